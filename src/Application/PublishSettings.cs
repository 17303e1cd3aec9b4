/*
 * Holds the inputs for publishing as plain properties. PublishTargetSettings names the project,
 * target, remote process, cloud login and connector, and PublishSettings adds one destination with
 * its URL, output files and language.
 */
using TELTATRO.CatapultProjectKit;
using TELTATRO.CloudApiKit.Models.Publication;
using TELTATRO.CoreKit;
using TELTATRO.Xml;

namespace TELTATRO.ConsoleCatapultCompilerKit.Application
{
    public class PublishTargetSettings
    {
        public CatapultProject Project { get; set; }

        public CatapultTargetFile Target { get; set; }

        public string RemoteProcess { get; set; }

        public string CloudBearerToken { get; set; }

        public string CloudUsername { get; set; }

        public string CloudPassword { get; set; }

        public string CloudApiUrl { get; set; }

        public ConnectorModel CloudConnector { get; set; }
    }

    /// <summary>
    /// Inherits every target-level field, so one object carries both the shared login and a single
    /// destination.
    /// </summary>
    public class PublishSettings : PublishTargetSettings
    {
        public CatapultDestinationFile DestinationFile { get; set; }

        public Url DestinationUrl { get; set; }

        /// <summary>
        /// Holds the output files to send to DestinationUrl.
        /// </summary>
        public UrlList Files { get; set; }

        public string Language { get; set; }
    }
}
