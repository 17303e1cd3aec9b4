/*
 * Lists the publication event kinds; Unknown comes first with value zero, so it is the default for
 * a PublicationNotification whose EventType was never set.
 */
namespace TELTATRO.ConsoleCatapultCompilerKit.Model
{
    public enum PublicationEventType
    {
        Unknown,
        IncProgress,
        IncProgress2,
        SetProgress,
        SetProgress2,
        Log,
        PublicationStarted,
        PublicationComplete,
        PublicationFailed,
        PublicationQueued,
        PublicationProcessing,
        GettingSource,
        GettingSourceComplete,
        PublicationCanceled,
        PublicationAborted,
        CompilePublishStart,
        CompilePublishComplete,
        CompilePublishFailed
    }
}
