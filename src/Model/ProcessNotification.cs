/*
 * Defines the messages that report build and publication events. The base class carries the shared
 * fields. Each subclass fixes its header and event-type types and returns a constant Action, so
 * consumers can tell the two kinds apart without a type check.
 */
using TELTATRO.CoreKit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Model
{
    /// <summary>
    /// Unknown is first with value zero, so it is the EventType of any BuildNotification whose
    /// event type was never set.
    /// </summary>
    public enum BuildEventType
    {
        Unknown,
        IncProgress,
        IncProgress2,
        SetProgress,
        SetProgress2,
        Log,
        LogCompileStatus,
        BuildStart,
        BuildComplete,
        BuildFailed,
        PublishStart,
        PublishComplete,
        PublishFailed,
        BatchBuildStart,
        BatchBuildComplete,
        TargetStart,
        TargetComplete,
        BuildCancelled,
        SynchronizeTargets,
        CompressOutput,
        CompileStart,
        CompileComplete,
        CompileFailed
    }

    /// <summary>
    /// Generic over the header type and event-type enum, and only Action is abstract, so subclasses
    /// differ only by their type arguments and that one value.
    /// </summary>
    public abstract class ProcessNotification<THeader, TEventType>
    {
        public THeader Header { get; set; }

        public abstract ProcessNotificationActions Action { get; }

        public TEventType EventType { get; set; }

        public LogEntry LogEntry { get; set; }
        public LogMessageType LogMessageType { get; set; }
        public ProcessInformation Summary { get; set; }
        public ProcessProgress Progress { get; set; }
        public int SubStep { get; set; }
    }

    /// <summary>
    /// Notification about publication event
    /// </summary>
    public class PublicationNotification : ProcessNotification<PublicationHeader, PublicationEventType>
    {
        public override ProcessNotificationActions Action
        {
            get { return ProcessNotificationActions.Publication; }
        }
    }

    /// <summary>
    /// Notification about build event
    /// </summary>
    public class BuildNotification : ProcessNotification<BuildHeader, BuildEventType>
    {
        public override ProcessNotificationActions Action
        {
            get { return ProcessNotificationActions.Build; }
        }
    }
}
