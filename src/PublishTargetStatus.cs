namespace TELTATRO.ConsoleCatapultCompilerKit
{
    /// <summary>
    /// Publication process result statuses, can be used for exit codes or getting the details of the process termination.
    /// </summary>
    public enum PublishTargetStatus
    {
        /// <summary>
        /// No destinations, output, errors etc since publication process hasn't really started.
        /// </summary>
        None = 0,

        /// <summary>
        /// Everything is good. Process completed. Destinations, output and other stuff is specified.
        /// </summary>
        Success = 1,

        /// <summary>
        /// No destinations where specified, obviously nothing to publish.
        /// </summary>
        FailNoDestinations = 2,

        /// <summary>
        /// No files for publishing.
        /// </summary>
        FailNoOutput = 3,

        /// <summary>
        /// Just unknown fail. Most probably error happened in the middle of the publication. Check the log.
        /// </summary>
        Fail = 4
    }
}
