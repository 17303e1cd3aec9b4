// Stands in for the maker's CoreKit library: the execution context that logs to the console and raises log and progress events.
using System;
using System.Threading;

namespace TELTATRO.CoreKit
{
	public delegate void RaiseCodedExceptionHandler(string format, int code, params object[] args);

	public enum LogMessageType
	{
		Message,
		Warning,
		Error
	}

	public class LogEntry
	{
		public int ErrorID { get; set; }
		public string Target { get; set; }
		public string Message { get; set; }
		public string LongMessage { get; set; }
		public string Subsystem { get; set; }
		public string File { get; set; }
		public int LineIndex { get; set; }
		public int CharIndex { get; set; }
	}

	/// <summary>
	/// Lines and warnings go to standard output and errors to standard error; every line and entry
	/// is also raised as <see cref="LogEntryEvent2"/> under its tab ("Errors", "Warnings" or the
	/// line's own tab).
	/// </summary>
	public class ExecContext
	{
		public delegate void IncProgressDelegate(int d);
		public delegate void SetProgressDelegate(int value, int max);

		public event Action<string, LogEntry> LogEntryEvent2;
		public event IncProgressDelegate IncProgressEvent;
		public event IncProgressDelegate IncProgress2Event;
		public event SetProgressDelegate SetProgressEvent;
		public event SetProgressDelegate SetProgress2Event;

		public ExecContext(CancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
		}

		public CancellationToken CancellationToken { get; }
		public object LogOptions { get; set; }
		public bool DisableExceptions { get; set; }
		public Exception LastException { get; set; }

		public void LogLine(string tab, string message)
		{
			Console.WriteLine(message);
			LogEntryEvent2?.Invoke(tab, new LogEntry { Message = message });
		}

		/// <summary>
		/// Writes a result alone to standard output, with no log decoration and no event.
		/// </summary>
		public void LogOutput(string text)
		{
			Console.WriteLine(text);
		}

		public void LogWarning(LogEntry entry)
		{
			Console.WriteLine(entry.Message);
			LogEntryEvent2?.Invoke("Warnings", entry);
		}

		public void LogException(LogEntry entry)
		{
			if (!DisableExceptions)
			{
				Console.Error.WriteLine(entry.Message);
				LogEntryEvent2?.Invoke("Errors", entry);
			}
		}

		public void LogException(string format, params object[] args)
		{
			string message = args.Length > 0 ? string.Format(format, args) : format;
			LogException(new LogEntry { ErrorID = -1, Message = message, LongMessage = message });
		}

		public void IncProgress(int d)
		{
			IncProgressEvent?.Invoke(d);
			IncProgress2Event?.Invoke(d);
		}

		public void SetProgress(int value, int max)
		{
			SetProgressEvent?.Invoke(value, max);
			SetProgress2Event?.Invoke(value, max);
		}
	}
}
