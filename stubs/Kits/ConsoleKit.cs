// Stands in for the maker's ConsoleKit and ConsoleAsyncKit libraries: the console application base.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.ConsoleKit
{
	public enum LogEntryDestination
	{
		Message,
		Warning,
		Error
	}

	/// <summary>
	/// Ends a run with its message on standard error and its code as the exit code.
	/// </summary>
	public class CodedException : Exception
	{
		public CodedException(string message, int code)
			: base(message)
		{
			Code = code;
		}

		public int Code { get; }
	}
}

namespace TELTATRO.ConsoleAsyncKit
{
	using TELTATRO.ConsoleKit;

	public abstract class AsyncConsoleApplication
	{
		private readonly Dictionary<string, string> mArguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public abstract string RegistryRoot { get; }
		public ProductConfiguration ProductConfiguration { get; set; }
		public bool ShowHelpOnZeroArguments { get; set; }
		public string Title { get; set; }
		public virtual bool ShowVersionHeader => true;
		public ExecContext ExecContext { get; private set; }

		#region /// Log properties ///

		public bool AppendToLogFile { get; set; }
		public IUrl AppendLogFile { get; set; }
		public IUrl AppendLogBaseUrl { get; set; }
		public IUrl AppendLogTargetBaseUrl { get; set; }
		public IUrl ErrorsLog { get; set; }
		public IUrl WarningsLog { get; set; }
		public IUrl MessagesLog { get; set; }
		public LogFile LogFile { get; set; }

		#endregion

		/// <summary>
		/// Parses <c>-name value</c>, <c>-flag</c> and <c>--flag</c> (a flag with no value is true),
		/// shows the version header and, with no arguments, the help; otherwise runs
		/// <see cref="RunAsync"/> with a token that Ctrl+C cancels. Returns the exit code.
		/// </summary>
		public int Run(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].StartsWith("-"))
				{
					bool hasValue = i + 1 < args.Length && !Regex.IsMatch(args[i + 1], "^--?[A-Za-z]");
					mArguments[args[i].TrimStart('-')] = hasValue ? args[++i] : "true";
				}
			}

			InitializeCodeBaseFolder(AppDomain.CurrentDomain.BaseDirectory);
			InitializeWebUrlPaths();
			Registry.Shared = new Registry(new PropertyPath { "CurrentUser", "Software", "TorbeTra Software", RegistryRoot });

			if (ShowVersionHeader)
			{
				Console.WriteLine("{0} {1} {2}", Title, Branding.Name, Branding.Version);
			}

			if (args.Length == 0 && ShowHelpOnZeroArguments)
			{
				ShowHelp();
				return 0;
			}

			using (var cancellation = new CancellationTokenSource())
			{
				ConsoleCancelEventHandler cancel = (sender, e) =>
				{
					e.Cancel = true;
					CancelButtonPressed();
					cancellation.Cancel();
				};
				Console.CancelKeyPress += cancel;

				try
				{
					return RunAsync(cancellation.Token).GetAwaiter().GetResult();
				}
				catch (CodedException ex)
				{
					Console.Error.WriteLine(ex.Message);
					return ex.Code;
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
					return 1;
				}
				finally
				{
					Console.CancelKeyPress -= cancel;
					Cleanup();
				}
			}
		}

		protected abstract Task<int> RunAsync(CancellationToken cancellationToken);

		public virtual void InitExecContext(CancellationToken cancellationToken)
		{
			ExecContext = new ExecContext(cancellationToken);
			ExecContext.LogEntryEvent2 += AppendToLog;
		}

		private void AppendToLog(string tab, LogEntry entry)
		{
			if (!AppendToLogFile)
			{
				return;
			}

			if (tab == "Errors" || tab == "Warnings")
			{
				AppendLogEntry(tab == "Errors" ? LogEntryDestination.Error : LogEntryDestination.Warning, GetAppendedEntry(entry));
			}
			else
			{
				AppendLogMessage(entry.Message + Environment.NewLine);
			}
		}

		public void RaiseCodedException(string format, int code, params object[] args)
		{
			throw new CodedException(args.Length > 0 ? string.Format(format, args) : format, code);
		}

		#region /// Arguments ///

		public bool ContainsArgument(string name)
		{
			return mArguments.ContainsKey(name);
		}

		public string GetStringArgument(string name, string defaultValue)
		{
			return mArguments.TryGetValue(name, out string value) ? value : defaultValue;
		}

		public bool GetBoolArgument(string name, bool defaultValue)
		{
			return bool.TryParse(GetStringArgument(name, null), out bool value) ? value : defaultValue;
		}

		public int GetIntArgument(string name, int defaultValue)
		{
			return int.TryParse(GetStringArgument(name, null), out int value) ? value : defaultValue;
		}

		public Guid GetGuidArgument(string name, Guid defaultValue)
		{
			return Guid.TryParse(GetStringArgument(name, null), out Guid value) ? value : defaultValue;
		}

		public void CheckStringArgument(string name)
		{
			if (string.IsNullOrEmpty(GetStringArgument(name, null)))
			{
				throw new ArgumentException("Missing console argument: " + name);
			}
		}

		#endregion

		#region /// Overridables ///

		protected virtual void InitializeCodeBaseFolder(string baseDirectory)
		{
			Url.CodeBaseFolder = new Url(baseDirectory, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
		}

		protected virtual void InitializeWebUrlPaths()
		{
		}

		protected virtual void ShowHelp()
		{
		}

		protected virtual void CancelButtonPressed()
		{
		}

		protected virtual void Cleanup()
		{
		}

		protected virtual void LogLine(string format, params object[] args)
		{
			ExecContext.LogLine("Output", string.Format(format, args));
		}

		protected virtual string GetAppendedEntry(LogEntry entry)
		{
			return entry.Message;
		}

		protected virtual void AppendLogEntry(LogEntryDestination destination, string message)
		{
		}

		protected virtual void AppendLogMessage(string message)
		{
		}

		#endregion
	}
}
