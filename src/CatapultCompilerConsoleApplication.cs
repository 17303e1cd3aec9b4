/*
 * Runs a command-line build tool. Depending on the arguments, it activates or deactivates license
 * connectors, resolves variable text for one target, compiles and publishes targets of a project,
 * or exports a project. For compiles, RunCompilerAsync loads the project and picks the process
 * targets from a batch file, from one named target, or from all targets. It then builds and
 * publishes each one, tallying results in a ProjectBuildStatus whose error code becomes the return
 * value. When logging is on, the AppendLogEntry and AppendLogMessage overrides send entries to
 * three temporary files, which CreateLogFile merges into one XML log and then deletes. Lifecycle
 * points and ExecContext progress and log events are forwarded best-effort to an optional
 * notification client, and the per-target fields mBuildInfo and mCurrentBuildStatus make the order
 * of these calls significant.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.CatapultProjectKit;
using Newtonsoft.Json;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.ConsoleCatapultCompilerKit.Application;
using TELTATRO.LicensingKit;
using TELTATRO.XmlKit;
using TELTATRO.CoreKit;
using TELTATRO.PublishingKit;
using TELTATRO.ConsoleKit;
using TELTATRO.AppKit;
using TELTATRO.AppKit.Extensions;
using System.Web;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.WpfKit;
using TELTATRO.CommonInterfacesKit.SourceControl;
using System.Text;
using TELTATRO.CatapultProjectFlareKit;
using TELTATRO.CatapultProjectExporterKit;
using TELTATRO.ConsoleAsyncKit;
using TELTATRO.ConsoleLicensingKit;
using TELTATRO.TaskSchedulerKit;
using Service.BuildNotifications.Client;
using Task = System.Threading.Tasks.Task;
using TELTATRO.CloudApiKit;
using TELTATRO.CloudApiKit.Models;
using TELTATRO.CloudApiKit.Models.Publication;
using TELTATRO.CloudApiKit.Helpers;
using TELTATRO.SourceSafeKit.Extensions;

namespace TELTATRO.ConsoleCatapultCompilerKit
{
	public partial class CatapultCompilerConsoleApplication : AsyncConsoleApplication, ILicenseApplication
	{
		/// <summary>
		/// Stays null until InitializeLicenseWrapper first runs; every licensing path goes through
		/// that method, and ShutdownLicenseController tolerates the null case.
		/// </summary>
		private ConsoleLicensingWrapper mLicenseWrapper;
		/// <summary>
		/// Replaced by a fresh object at the start of every BuildTargetAsync and PublishTargetAsync
		/// call. LogEventEntry counts error IDs into whichever object is current and ignores events
		/// while this is still null.
		/// </summary>
		private BuildStatusValues mCurrentBuildStatus;
		/// <summary>
		/// Open only between OpenLogStreams and CloseLogStreams. While its stream can write,
		/// AppendLogEntry diverts error entries here instead of to the base logger.
		/// </summary>
		private StreamWriter ErrorLogWriter { get; set; }
		private StreamWriter WarningLogWriter { get; set; }
		private StreamWriter MessageLogWriter { get; set; }

		/// <summary>
		/// Lazily filled by ProcessID so the process lookup happens at most once.
		/// </summary>
		private int? mProcessID;

		public override string RegistryRoot
		{
			// Also used as the last segment of the read-only registry path in InitializeLocalPaths
			// and passed to the licensing wrapper as its registry root.
			get { return "Flare"; }
		}

		public int ProcessID
		{
			// The assignment inside the null-coalescing expression caches the id on first read;
			// later reads return the cached value without querying the process again.
			get { return mProcessID ?? (mProcessID = Process.GetCurrentProcess().Id).Value; }
		}

		/// <summary>
		/// Created only in RunCompilerAsync for cloud builds or when -remoteAddress is given, so it
		/// stays null for plain local runs; every notification helper and event handler checks for
		/// null before using it.
		/// </summary>
		private IBuildNotificationClient mNotificationClient;
		/// <summary>
		/// Created once per RunCompilerAsync call; its Target and ParentTarget are filled for the
		/// current target and cleared after it, so notifications sent between targets carry no
		/// target path.
		/// </summary>
		private IBuildInfo mBuildInfo;
		/// <summary>
		/// Guards the ErrorCount dictionary in LogEventEntry, whose async void handler can be
		/// entered from several log events.
		/// </summary>
		private object mBuildSync = new object();
		/// <summary>
		/// Set from -verboseLogging: true forwards whole log entries to the notification client,
		/// false forwards only the message text as a compile status.
		/// </summary>
		private bool mSendLogMessages;
		/// <summary>
		/// Copied from the cloud test in RunCompilerAsync so GetFilePathForLog can format paths the
		/// same way for every log entry.
		/// </summary>
		private bool mIsCloudBuild;

		/// <summary>
		/// Gets or sets the reports folder URL.
		/// </summary>
		/// <value>The reports folder URL.</value>
		private IUrl ReportsFolderBaseUrl
		{
			// Set per target when logging is on; GetAppendedEntry makes entry file paths relative
			// to it when the log destination is Reports.
			get; set;
		}

		#region /// Constructor ///

		public CatapultCompilerConsoleApplication()
		{
			// The product configuration is created first because the branding, the global
			// variables and the shared application all copy values out of it below.
			ProductConfiguration = new CatapultProductConfiguration();
			// With no arguments at all the base class shows the help text instead of running.
			ShowHelpOnZeroArguments = true;
			Title = "madbuild";
			Branding.Name = ProductConfiguration.Name;
			Branding.Version = ProductConfiguration.Version;
			Branding.ApplicationVersion = new Version(ProductConfiguration.AssemblyVersion);
			GlobalVariables.ProgramVersion = ProductConfiguration.ProgramVersion;
			GlobalVariables.ProgramVersionValue = ProductConfiguration.ProductKeyVersion;
			GlobalVariables.ReleaseStatus = ProductConfiguration.ProductReleaseStatus;
			GlobalVariables.ProgramTitle = ProductConfiguration.ProductTitle;
			AppKit.Application.Shared.ProductConfiguration = ProductConfiguration;
			// The shared container is assigned in the constructor, so it exists before RunAsync or
			// any cloud component resolves services.
			TorbeTraContainer.Shared = InitIocContainer();
		}

		#endregion

		protected override void Cleanup()
		{
			// Closing the log streams after base cleanup releases the handles on the temporary log
			// files even when a run ends without reaching CreateLogFile.
			base.Cleanup();
			CloseLogStreams();
		}

		protected override void AppendLogEntry(LogEntryDestination dest, string message)
		{
			// The null-conditional chain sends the entry to the base logger when there is no
			// writer or no stream; a closed FileStream reports CanWrite as false, so entries
			// logged after CloseLogStreams also fall through.
			if (dest == LogEntryDestination.Error
			    && ErrorLogWriter?.BaseStream?.CanWrite == true)
			{
				ErrorLogWriter.Write(message);
			}
			else if (dest == LogEntryDestination.Warning
			         && WarningLogWriter?.BaseStream?.CanWrite == true)
			{
				WarningLogWriter.Write(message);
			}
			else
			{
				// Reached for every destination other than Error and Warning, and for errors or
				// warnings whenever their file writer cannot write.
				base.AppendLogEntry(dest, message);
			}
		}

		protected override void AppendLogMessage(string message)
		{
			// Same fallback rule as AppendLogEntry: plain messages go to the message file only
			// while its stream is writable.
			if (MessageLogWriter?.BaseStream?.CanWrite == true)
			{
				MessageLogWriter.Write(message);
			}
			else
			{
				base.AppendLogMessage(message);
			}
		}

		protected override async Task<int> RunAsync( CancellationToken cancellationToken )
		{
            // Sets the shared font creator and product configuration again at run time before any
            // project or compiler code needs them.
            AppKit.Application.Shared.FontCreator = WpfFont.Creator.Shared;
            AppKit.Application.Shared.ProductConfiguration = ProductConfiguration;

            // May replace FileSystem.Shared, so it has to run before any project, credentials or
            // log path is checked on disk.
            InitializeSharePointFileSystem();
			
			// Subscribes this class's progress and log handlers; the event handlers depend on this
			// having been called before any build starts.
			InitExecContext( cancellationToken );

			int result = 0;

			//only accepts console commands during activation:
			//--activate -connector "connector name"
			//--deactivate -connector "connector name"
			//--activate (activates all)
			//--deactivate (deactivates all)
			if (ContainsArgument("activate"))
			{
				if (ContainsArgument("connector"))
				{
					// With -connector only the named connector is activated; without it
					// ActivateAll is used.
					result = await ActivateConnector(GetStringArgument("connector",null));
				}
				else
				{
					result = await ActivateAll();
				}
				return result;
			}

			if (ContainsArgument("deactivate"))
			{
				if (ContainsArgument("connector"))
				{
					result = await DeactivateConnector(GetStringArgument("connector", null));
				}
				else
				{
					result = await DeactivateAll();
				}
				return result;
			}

			// Every compile, variable-text and export run passes through the license check; only
			// the activation commands above skip it.
			CheckLicense( );

			string project = GetStringArgument("project", null);
			string export = GetStringArgument("export", null);

			// When both -project and -export are given, -project wins and the export is not run.
			if (!string.IsNullOrEmpty(project))
			{
				string resolveVariableText = GetStringArgument("resolveVariableText", null);

				// A non-empty -resolveVariableText switches to the text-resolution mode, which
				// prints one resolved string and compiles nothing.
				if (!string.IsNullOrEmpty(resolveVariableText))
				{
					result = RunResolveVariableText( project, resolveVariableText );
				}
				else
				{
					result = await RunCompilerAsync(project);
				}
			}
			else if (!string.IsNullOrEmpty(export))
			{
				result = RunExporter( export );
			}
			else
			{
				// Neither mode argument was given, so the run ends with an exception carrying the
				// localized message.
				throw new Exception(S.Get(212, "Missing console argument") + ": " + S.Get(223, "\"project\" or \"export\" must be included in arguments"));
			}

			return result;
		}

		/// <summary>
		/// Evaluated on each read, so it follows the current arguments rather than a value stored
		/// in the constructor.
		/// </summary>
		public override bool ShowVersionHeader => ShouldShowVersionHeader();

		private bool ShouldShowVersionHeader()
		{
			// The header is hidden whenever -resolveVariableText is present, leaving the resolved
			// text as the only console output of that mode.
			return GetStringArgument( "resolveVariableText", null ) == null;
		}

		private ITorbeTraContainer InitIocContainer()
		{
			// Starts from the application's default container and adds the cloud API, console
			// cloud API and cloud registries on top of it.
			var container = AppKit.Application.InitAppIocContainer();

			container.AddRegistry(new CloudApiKit.DependencyInjectionRegistry());
			container.AddRegistry(new CloudApiKit.ConsoleDependencyInjectionRegistry());
			container.AddRegistry(new CloudKit.DependencyInjectionRegistry());

			return container;
		}

		private void OpenLogStreams()
		{
			// Closing first means a later target's call does not leave the previous target's
			// writers open on their files.
			CloseLogStreams();

			// ErrorsLog, WarningsLog and MessagesLog must already be set by the caller;
			// RunCompilerAsync and RunExporter both assign them right before calling this.
			ErrorLogWriter = CreateLogStreamWriter(ErrorsLog);
			WarningLogWriter = CreateLogStreamWriter(WarningsLog);
			MessageLogWriter = CreateLogStreamWriter(MessagesLog);
		}

		private StreamWriter CreateLogStreamWriter(IUrl logLocation)
		{
			// The containing folder is created when missing so that the FileStream constructor
			// below can create the file.
			if (!logLocation.ToFolder().DoesDirectoryExist())
			{
				FileSystem.Shared.CreateDirectory(logLocation.ToFolder());
			}

			// Create truncates an existing file, so no trailing bytes of an older, longer log remain
			// after the new content.
			var result = new StreamWriter(new FileStream(logLocation.ToFileSystemPath(), FileMode.Create, FileAccess.Write))
			{
				// With AutoFlush each Write reaches the file immediately, so the temporary files
				// are complete up to the last entry when CreateLogFile later reads them.
				AutoFlush = true
			};

			return result;
		}

		/// <summary>
		/// Safe to call repeatedly and before any stream was opened, since DisposeLogStream skips
		/// null writers.
		/// </summary>
		private void CloseLogStreams()
		{
			DisposeLogStream(ErrorLogWriter);
			DisposeLogStream(WarningLogWriter);
			DisposeLogStream(MessageLogWriter);
		}

		private void DisposeLogStream(StreamWriter writer)
		{
			if (null != writer)
			{
				// The base stream is taken before disposing the writer and disposed separately
				// afterwards.
				var stream = writer.BaseStream;
				// The properties keep referring to the disposed writers; AppendLogEntry's CanWrite
				// test is what routes later entries back to the base logger.
				writer.Dispose();
				if (null != stream) stream.Dispose();
				writer = null;
			}
		}

		public virtual IBuildNotificationClient CreateBuildNotificationClient(bool isPublish)
		{
			// The isPublish flag is not used here; the client address comes from the
			// -remoteAddress argument. The method is virtual so a subclass can supply another
			// client.
			return new BuildNotificationWcfClient(this.GetStringArgument("remoteAddress", null));
		}

		private async Task<int> RunCompilerAsync(string projectSrc)
		{
			// Stays 0 unless the project's build status later sets another code; early returns
			// below for credential problems also return 0.
			int errorCode = 0;
			string target = GetStringArgument("target", null);
			string batchTarget = GetStringArgument("batch", null);
			// Logging is on when either -log is passed or the compiler settings ask for a log on
			// every build.
			bool createLog = GetBoolArgument("log", false) || CompilerSettings.Shared.SaveLogOnBuild;
			string job = GetStringArgument("job", null);
			var recompile = GetBoolArgument("recompile", false);

			string remoteProcess = GetStringArgument("remoteProcess", null);
			string remoteAddress = GetStringArgument("remoteAddress", null);
			// -1 is the default for the numeric arguments here and stands for "not given";
			// projectId, for example, is applied only when greater than zero.
			int remoteProcessId = GetIntArgument("remoteProcessId", -1);
			bool useRemoteArguments = GetBoolArgument("useRemoteArguments", false);
			bool buildTarget = GetBoolArgument("buildTarget", false);
			bool publishTarget = GetBoolArgument("publishTarget", false);
			bool viewAfterBuild = GetBoolArgument("viewAfterBuild", false);
			string logFilePath = GetStringArgument("logFile", null);
			mSendLogMessages = GetBoolArgument("verboseLogging", false);
			string remoteServerType = GetStringArgument("remoteServerType", "local");
			int localBuildId = GetIntArgument("buildId", -1);
			Guid guidBuildId = GetGuidArgument("buildGuid", Guid.Empty);
			int publicationId = GetIntArgument("publicationId", -1);
			int projectId = GetIntArgument("projectId", -1);
			string messageLogParam = GetStringArgument("messagesLogFile", string.Empty);
			string warningLogParam = GetStringArgument("warningsLogFile", string.Empty);
			string errorLogParam = GetStringArgument("errorsLogFile", string.Empty);
			bool skipSourceControlSync = GetBoolArgument("skipSourceControlSync", false);
			bool skipAutoSync = GetBoolArgument("skipAutoSync", false);
			string gitExeCustomPath = GetStringArgument("gitPath",null);
			string cloudBearerToken = GetStringArgument("centralBearerToken", null);
			string cloudUsername = GetStringArgument("centralUsername", null);
			string cloudPassword = GetStringArgument("centralPassword", null);
			string cloudInstance = GetStringArgument("centralInstance", null);
			string cloudGitUser = GetStringArgument("centralGitUser", null);
			string cloudGitPassword = GetStringArgument("centralGitPassword", null);
			string cloudBuildLanguageBranchesString = GetStringArgument("buildLanguageBranches", null);
			// The key paths are wrapped in Url objects even when the arguments are absent; the
			// compilers receive them as they are.
			IUrl cloudGitPrivateKey = new Url(GetStringArgument("centralGitPrivateKey", null), UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			IUrl cloudGitPublicKey = new Url(GetStringArgument("centralGitPublicKey", null), UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			string commandLineCredentialsJson = GetStringArgument("credentials", null);
			IUrl commandLineCredentialsFilePath = new Url(GetStringArgument("credentials-file", null), UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			string cloudConnector = GetStringArgument( "centralConnector", null );

			// A -credentials-file path that does not exist ends the run with code 0 before
			// anything else happens, without creating a build record or any notification.
			if (!Url.IsNullOrEmpty(commandLineCredentialsFilePath)
				&& !FileSystem.Shared.DoesFileExist(commandLineCredentialsFilePath))
			{
				// Abort without logging executions, otherwise these may result in a lot of no-op executions in case of frequently running schedules.
				Console.Error.WriteLine(string.Format(S.Get(253, "File not found: {0}"), commandLineCredentialsFilePath.ToFileSystemPath()));
				return 0;
			}

			// If either the inline JSON or the file fails to load, the expected format is printed
			// to standard error and the run ends with code 0.
			if (!CommandLineCredentials.TryLoad(commandLineCredentialsJson) ||
				!CommandLineCredentials.TryLoadFile(commandLineCredentialsFilePath))
			{
				ShowCredentialsFormat();
				return 0;
			}

			// The same cloud test is repeated in InitializeCodeBaseFolder: a case-insensitive
			// "cloud" server type, or the presence of an HTTP context.
			bool isCloudBuild = string.Equals(remoteServerType, "cloud", StringComparison.InvariantCultureIgnoreCase) || HttpContext.Current != null;
			// Kept in a field so log path formatting in GetFilePathForLog knows the build kind
			// without receiving it as a parameter.
			mIsCloudBuild = isCloudBuild;

			// For a cloud publish the record id is the publication id; otherwise it is the local
			// build id. With -remoteServerType cloud -publishTarget -publicationId 42 the id is
			// 42, while a local run with -buildId 7 gets 7.
			mBuildInfo = new BuildInfo()
			{
				Id = isCloudBuild && publishTarget ? publicationId : localBuildId,
				Guid = guidBuildId,
				ProcessId = ProcessID,
			};

			if (isCloudBuild)
			{
				// Cloud builds redirect all application paths to the executable folder before the
				// project path is made absolute or loaded.
				InitializeLocalPaths();
			}

			if (gitExeCustomPath != null)
			{
				// A custom git executable is registered globally before any source control sync
				// can run during the build.
				GitInstallationHelper.ExecutablePath = new Url(gitExeCustomPath, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			}

			// Validates that the -project argument is really present before the path is made
			// absolute.
			CheckStringArgument("project");
			projectSrc = FileSystem.MakeAbsoluteLocalPath(projectSrc);

			// A notification client is created for cloud builds and whenever a remote address was
			// supplied; otherwise every notification helper becomes a no-op.
			if (isCloudBuild || !string.IsNullOrEmpty(remoteAddress))
			{
				if (isCloudBuild)
				{
					// save compiler settings locally
					var localSettings = new CloudTargetCompilerSettings();
                    // Cloud builds give the target compilers a cloud-specific settings object
                    // before any compiler is created.
                    TargetCompiler.LocalSettings = localSettings;
                    
                    // Virtual hook; the implementation here does nothing, so subclasses decide
                    // what image manager a cloud build uses.
                    SetVectorImageManagerInstance();
                }

                mNotificationClient = CreateBuildNotificationClient(publishTarget);
				// TryOpenAsync is awaited before the first notification so the client is ready
				// when BatchBuildStartedAsync or TargetStartedAsync ping it.
				await mNotificationClient.TryOpenAsync();
			}

			Url projUrl = new Url(projectSrc, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);

			// For a missing project the scheduled job named by -job is disabled first, then the
			// ProjectFileDoesNotExist code is raised with the absolute path.
			if (!FileSystem.DoesFileExist(projUrl))
			{
				DisableJob(job);
				this.RaiseCodedException(S.Get(9, "The project file {0} does not exist."), CatapultCompilerConsoleReturnCodes.ProjectFileDoesNotExist, projUrl.ToFileSystemPath() );
			}

			// The project is disposed at the end of the block, after every target has been built,
			// published and logged.
			using (var proj = new CatapultProject())
			{
				proj.Load(projUrl);

				// A positive -projectId overrides the id stored in the project file; the default
				// of -1 leaves it untouched.
				if (projectId > 0)
				{
					proj.ContentCentralId = projectId;
				}

				// Candidate target files are collected once; the single-target and all-target
				// branches below choose from this list, while batch mode reads its own list.
				UrlList targetFiles = proj.CollectTargets(isCloudBuild);
				List<ProcessTarget> targets = new List<ProcessTarget>();
				IUrl batchTargetUrl = null;

				// Three selection modes, checked in this order: a batch file, one named target, or
				// every target of the project.
				if (null != batchTarget)
				{
					batchTargetUrl = proj.GetBatchTargetUrl(batchTarget);
					// The batch file's absolute path is stored as ParentTarget on each process
					// target it contains.
					var batchTargetName = batchTargetUrl.ToFileSystemPath();

					if (!FileSystem.DoesFileExist(batchTargetUrl))
					{
						DisableJob(job);
						this.RaiseCodedException(S.Get(194, "The batch file {0} does not exist."), CatapultCompilerConsoleReturnCodes.BatchFileDoesNotExist, batchTargetUrl.ToFileSystemPath());
					}

					var batchFile = proj.LoadBatchTarget(batchTargetUrl);

					foreach (var processTarget in batchFile.Targets)
					{
						processTarget.ParentTarget = batchTargetName;

						// With -useRemoteArguments the batch file's flags are replaced outright
						// and can be turned off; otherwise the arguments can only switch flags on.
						// A batch entry with Build true and Publish false becomes Build true and
						// Publish true under -publishTarget alone, but Build false under
						// -useRemoteArguments without -buildTarget.
						if (useRemoteArguments)
						{
							processTarget.Build = buildTarget;
							processTarget.Publish = publishTarget;
						}
						else
						{
							if (buildTarget)
							{
								processTarget.Build = buildTarget;
							}

							if (publishTarget)
							{
								processTarget.Publish = publishTarget;
							}
						}

						// In batch mode entries with neither flag set are dropped; the other two
						// modes add every matching target and rely on the loop's own flag check to
						// skip idle ones.
						if (processTarget.Build || processTarget.Publish)
						{
							targets.Add(processTarget);
						}
					}
				}
				else if (null != target)
				{
					foreach (var a in targetFiles)
					{
						// A target can be named either by its path relative to the target folder
						// or by its relative file name; both comparisons ignore case.
						string aRelativeTarget = a.ToRelative(proj.TargetFolder).ToString();
						string aRelativeFileTarget = a.ToRelativeFileName(proj.TargetFolder);

						if (aRelativeTarget.Equals(target, StringComparison.InvariantCultureIgnoreCase)
							|| aRelativeFileTarget.Equals(target, StringComparison.InvariantCultureIgnoreCase))
						{
							ProcessTarget t = new ProcessTarget(aRelativeFileTarget);

							if (useRemoteArguments)
							{
								t.Build = buildTarget;
								t.Publish = publishTarget;
							}
							else
							{
								if (buildTarget)
								{
									t.Build = buildTarget;
								}

								if (publishTarget)
								{
									t.Publish = publishTarget;
								}
							}
 
							targets.Add(t);
							// The first match wins, so at most one target is selected in this
							// mode.
							break;
						}
					}

					// No candidate matched the -target value, so the TargetNotFound code is raised
					// with the name as given.
					if (targets.Count == 0)
					{
						this.RaiseCodedException(S.Get(198, "The target file {0} does not exist."), CatapultCompilerConsoleReturnCodes.TargetNotFound, target);
					}
				}
				else
				{
					foreach (var a in targetFiles)
					{
						// Every collected target is added with flags set only by the arguments; a
						// target left with neither flag is still listed but does nothing in the
						// loop below.
						ProcessTarget t = new ProcessTarget(a.ToRelativeFileName(proj.TargetFolder));

						if (useRemoteArguments)
						{
							t.Build = buildTarget;
							t.Publish = publishTarget;
						}
						else
						{
							if (buildTarget)
							{
								t.Build = buildTarget;
							}

							if (publishTarget)
							{
								t.Publish = publishTarget;
							}
						}

						targets.Add(t);
					}
				}

				if (createLog)
				{
					// Turns on the base class's appending log; AppendLogBaseUrl starts at the
					// project output folder and is moved per target below.
					AppendToLogFile = true;

					AppendLogBaseUrl = proj.OutputFolder;
				}
				// The status object is sized by the number of targets marked for building;
				// publish-only targets are not counted here.
				int totalTargets = targets.Where(t => t.Build).Count();

				ProjectBuildStatus allBuilds = new ProjectBuildStatus(totalTargets);

				// The batch start and completion notifications bracket the whole target loop and
				// are sent only when -batch was given.
				if (!string.IsNullOrEmpty(batchTarget))
				{
					await BatchBuildStartedAsync();
				}

				foreach (ProcessTarget pt in targets)
				{
					bool isCentralPublish = false;
					string cloudApiUrl = null;
					if (createLog)
					{
						// Each target gets fresh temporary log files with a new GUID in the name
						// unless explicit paths were passed, in which case every target reuses the
						// same files.
						if (string.IsNullOrEmpty(errorLogParam))
						{
							this.ErrorsLog = proj.TempFolder.AddFile(string.Format("{0}{1}_", "MC_", Guid.NewGuid()), "mcentry");
						}
						else
						{
							this.ErrorsLog = new Url(errorLogParam, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
						}

						if (string.IsNullOrEmpty(warningLogParam))
						{
							this.WarningsLog = proj.TempFolder.AddFile(string.Format("{0}{1}_", "MC_", Guid.NewGuid()), "mcwarning");
						}
						else
						{
							this.WarningsLog = new Url(warningLogParam, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
						}

						if (string.IsNullOrEmpty(messageLogParam))
						{
							this.MessagesLog = proj.TempFolder.AddFile(string.Format("{0}{1}_", "MC_", Guid.NewGuid()), "mcmessage");
						}
						else
						{
							this.MessagesLog = new Url(messageLogParam, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
						}

						// A new in-memory log is created per target before OpenLogStreams
						// truncates or creates the three files.
						this.LogFile = new LogFile();

						OpenLogStreams();
					}

					// The result flags are cleared so that the publish step's "not built" check
					// reflects this run only.
					pt.HasBuilt = false;
					pt.HasPublished = false;

					if (createLog)
					{
						ReportsFolderBaseUrl = proj.ReportsFolder;

						// If multiple targets run, build a folder structure like outputfolder/targetname/imageset1 rather than just put
						// Everything directly in the output folder.
						AppendLogTargetBaseUrl = proj.OutputFolder.AddFolder(pt.Name);
					}

					// The target file name is the process target's name plus the target file
					// extension.
					string targetRelative = string.Format("{0}.{1}", pt.Name, CatapultTargetFile.Extension);

					var targetUrl = proj.GetTargetUrl(targetRelative);

					// Cloud builds report the target relative to the project base; local builds
					// report the absolute file system path.
					mBuildInfo.Target = isCloudBuild ?
						targetUrl.ToRelative(proj.BaseUrl).ToString() :
						targetUrl.ToFileSystemPath();

                    // ParentTarget is set only in batch mode; otherwise it stays null after being
                    // cleared at the end of the previous target.
                    if (batchTarget != null) {
                        mBuildInfo.ParentTarget = isCloudBuild ?
                            batchTargetUrl.ToRelative(proj.BaseUrl).ToString()
                            : batchTargetUrl.ToFileSystemPath();
                    }

                    // Build is no longer optional for a process target. Just skip the building part.
                    if (pt.Build || pt.Publish)
					{
						await TargetStartedAsync();

						// A missing target file logs error 10084, clears the target identity,
						// writes this target's log if logging is on, and moves on to the next
						// target.
						if (!targetUrl.DoesFileExist())
						{
							LogError(pt.Name, string.Format(S.Get(160, "Cannot build target {0}, file not found: {1}"), pt.Name, GetFilePathForLog(targetUrl, proj)), SharedStrings.Compiler, targetUrl, proj, 10084);

							mBuildInfo.ParentTarget = null;
							mBuildInfo.Target = null;

							if (!createLog) continue;

							CreateLogFile(proj, pt, logFilePath, isCloudBuild);

							continue;
						}

						CatapultTargetFile t = proj.LoadTarget(targetUrl, isCloudBuild);
						// Only non-cloud builds check for central destinations; the test looks for
						// a publishable destination whose type is "central".
						isCentralPublish = !isCloudBuild && CheckIfCentralDestination(proj, t);

						if (isCentralPublish)
						{
							CommandLineCredential centralCredential = LookupCentralCredential(out var madCloudServerModel);

							// Search for the target's url in the credentials file
							if ((cloudUsername.IsNullOrWhiteSpace() && cloudPassword.IsNullOrWhiteSpace()))
							{
								cloudUsername = centralCredential?.User;
								cloudPassword = centralCredential?.Password;
							}

							//overriding values from command line if exists
							cloudApiUrl = !cloudInstance.IsNullOrWhiteSpace() ? cloudInstance : GetCentralApiUrl(centralCredential, madCloudServerModel);
						}

                        if (pt.Build)
						{
							await BuildStartedAsync();

							BuildTargetSettings buildTargetSettings = new BuildTargetSettings
							{
								Target = t,
								RecompileMimicMovies = recompile,
								ViewAfterBuild = useRemoteArguments & viewAfterBuild,
								SkipSourceControlSync = skipSourceControlSync,
								SkipAutoSync = skipAutoSync,
								IsCloudBuild = isCloudBuild,
								CloudBearerToken = cloudBearerToken,
								CloudUsername = cloudUsername,
								CloudPassword = cloudPassword,
                                CloudInstance = cloudInstance,
								CloudGitUser = cloudGitUser,
								CloudGitPassword = cloudGitPassword,
								CloudGitPublicKey = cloudGitPublicKey,
								CloudGitPrivateKey = cloudGitPrivateKey,
								CloudBuildLanguageBranchesString = cloudBuildLanguageBranchesString
							};

							var buildStatus = await BuildTargetAsync(buildTargetSettings);

							// WasBuilt is set by BuildTargetAsync only when the compile loop
							// finished without an exception.
							if (buildStatus.WasBuilt)
							{
								allBuilds.BuildCount++;
								pt.HasBuilt = true;
								pt.LastBuilt = DateTime.Now;

								// Not used currently, but may be handy later:
								var outputFolder = t.OutputFolder;
								string generatedTarget = null;

								var outputFile = t.LoadOutputFile();

								if (outputFile.GeneratedTarget != null)
								{
									generatedTarget = outputFile.GeneratedTarget.ToFileSystemPath();
								}

								// Moves the general log base to a location derived from the
								// per-target base; when there is no per-target base the result is
								// null.
								AppendLogBaseUrl = AppendLogTargetBaseUrl?.ToPopRight();

								await BuildCompletedAsync(generatedTarget, buildStatus.Warnings, buildStatus.Exceptions, buildStatus.IgnoredWarnings);
							}
							else
							{
								allBuilds.FailedBuildCount++;
								await BuildFailedAsync(buildStatus.Warnings, buildStatus.Exceptions, buildStatus.IgnoredWarnings);
							}

							// Warning, exception and ignored-warning counts are added to the
							// project totals whether or not the build succeeded.
							allBuilds.Add(buildStatus);

							// For a central publish the log is written right after the build,
							// without the "Saving log" line. That closes the streams and deletes
							// the temporary files, so entries from the publish step go to the base
							// logger.
							if (createLog && isCentralPublish)
							{
								CreateLogFile(proj, pt, logFilePath, isCloudBuild, false);
							}
						}

						if (pt.Publish)
						{
							// A target marked to build that did not build is not published; a
							// publish-only target publishes whatever output already exists.
							if (pt.Build && !pt.HasBuilt)
							{
								LogError(pt.Name, S.Get(10, "Publish skipped: Target not built."), SharedStrings.Publisher, targetUrl, proj, 140000);
								mBuildInfo.ParentTarget = null;
								mBuildInfo.Target = null;

								if (!createLog)
								{
									continue;
								}

								CreateLogFile(proj, pt, logFilePath, isCloudBuild);

								continue;
							}

							// Counted before publishing, then taken back below when there was
							// nothing to publish to or nothing to publish.
							allBuilds.PublishAttempts++;

							await PublishStartedAsync();
							// The connector argument is Base64 text holding UTF-8 JSON, which is
							// decoded into a connector model; a blank argument leaves the
							// connector null.
							var connector = !string.IsNullOrWhiteSpace(cloudConnector) ? JsonConvert.DeserializeObject<ConnectorModel>( Encoding.UTF8.GetString( Convert.FromBase64String( cloudConnector ) ) ) : null;

							PublishTargetSettings publishTargetSettings = new PublishTargetSettings
							{
								Project = proj,
								Target = t,
								RemoteProcess = remoteProcess,
								CloudUsername = cloudUsername,
								CloudPassword = cloudPassword,
								CloudApiUrl = cloudApiUrl,
								CloudBearerToken = cloudBearerToken,
								CloudConnector = connector
							};

							var publishStatus = await PublishTargetAsync(publishTargetSettings);

							if (publishStatus == PublishTargetStatus.Success)
							{
								allBuilds.PublishCount++;
								pt.HasPublished = true;
								pt.LastPublished = DateTime.Now;
								await PublishCompletedAsync();
							}
							else
							{
								if (publishStatus == PublishTargetStatus.FailNoDestinations
									|| publishStatus == PublishTargetStatus.FailNoOutput)
								{
									// No selected destinations or an empty output folder is not
									// counted as a publish attempt, so only real publish failures
									// affect the attempt count.
									allBuilds.PublishAttempts--;
								}
								await PublishFailedAsync();
							}
						}

						// Sent only for targets that had Build or Publish set, matching the
						// TargetStartedAsync call at the top of this block.
						await TargetCompletedAsync();
					}

					// The target identity is cleared so notifications between targets, including
					// the batch completion, carry no target.
					mBuildInfo.ParentTarget = null;
					mBuildInfo.Target = null;
					
					// Central publishes already wrote their log after the build, so the
					// end-of-target log is written only for the others.
					if (createLog && !isCentralPublish)
					{
						CreateLogFile(proj, pt, logFilePath, isCloudBuild);
					}

					// The API URL is recomputed per target; the username and password variables,
					// by contrast, keep whatever the previous target set.
					cloudApiUrl = null;
				}//end foreach target

				if (!string.IsNullOrEmpty(batchTarget))
				{
					await BatchBuildCompletedAsync();
				}

				// The project-wide status converts its counts into the value returned from the
				// program.
				errorCode = allBuilds.GetErrorCode();
			}//end using project

			if (mNotificationClient != null)
			{
				// Closing and disposing are each wrapped so a notification failure cannot change
				// the build's return code.
				try { await mNotificationClient.CloseAsync(); } catch { }
				try { mNotificationClient.Dispose(); } catch { }
			}

			return errorCode;
		}

		private static CommandLineCredential LookupCentralCredential(out MadCloudServerModel server)
		{
			// The selected server's login address supplies the host and port used as the lookup
			// key in the credentials.
			server = new MadCloudServerAddresses().SelectedServer;

			var url = new Uri(server.Login);

			// Only a non-default port is part of the lookup: a login on port 443 over https looks
			// up the host with no port, while one on port 8443 looks it up with 8443.
			var port = !url.IsDefaultPort ? url.Port as int? : null;

			var credential = CommandLineCredentials.Lookup(url.Host, port, null);

			// We can't use 'madcapcentral.com' as the host because it's used by
			// the FileZilla workflow to identify destinations with the same host.
			// By convention, the URIs in the credentials file should also use this host.
			if (credential == null)
			{
				credential = CommandLineCredentials.Lookup("portal.madcapcentral.com", null, null);
			}

			return credential;
		}

		private static string GetCentralApiUrl(CommandLineCredential credential, MadCloudServerModel server)
		{
			var hostOverride = credential?.HostOverride;
			// Without a credential or without a host override there is no API URL to derive, and
			// the caller then keeps its own value or null.
			if (string.IsNullOrEmpty(hostOverride))
			{
				return null;
			}

			// If the override contains a scheme, just return it
			if (hostOverride.Contains("://"))
			{
				// An override that already has a scheme is used as given, with a trailing slash
				// added when missing.
				return hostOverride.EndsWith("/")
					? hostOverride
					: hostOverride + "/";
			}

			// If not, assume HTTPS, which is what Central requires
			return new Uri(server.Login).Scheme + "://" + hostOverride.TrimEnd('/') + "/";
		}

		private bool CheckIfCentralDestination(CatapultProject proj, CatapultTargetFile catapultTargetFile)
		{
			foreach (var destinationItem in catapultTargetFile.GetDestinations())
			{
				// Destinations not marked for publishing are ignored even when they are of the
				// central type.
				if (!destinationItem.Publish) continue;
				// A destination that cannot be loaded yields null and is skipped through the
				// null-conditional check below.
				var destination = proj.TryLoadDestination(destinationItem.DestinationPath);
				if (destination?.PublishType == "central")
				{
					return true;
				}
			}
			return false;

		}

		private int RunResolveVariableText(string projectSrc, string variableText)
		{
			// UTF-8 without a byte order mark keeps the printed text free of a leading marker for
			// programs reading this output.
			Console.OutputEncoding = new UTF8Encoding(false);
			
			// This mode needs -target in addition to -project.
			CheckStringArgument("target");
			string target = GetStringArgument("target", null);

			projectSrc = FileSystem.MakeAbsoluteLocalPath(projectSrc);

			Url projUrl = new Url(projectSrc, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);

			if (!FileSystem.DoesFileExist(projUrl))
			{
                this.RaiseCodedException(S.Get(9, "The project file {0} does not exist."), CatapultCompilerConsoleReturnCodes.ProjectFileDoesNotExist, projUrl.ToFileSystemPath() );
			}

			if (!variableText.IsNullOrEmpty())
			{
				using (CatapultProject p = new CatapultProject())
				{
					p.Load(projUrl);

					// The target name is resolved against the project's target folder and given
					// the target file extension, so "Sub/MyTarget" becomes that folder's
					// Sub/MyTarget file with the extension.
					IUrl targetUrl = new Url(target, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute).ToAbsolute(p.TargetFolder).ToExtension(CatapultTargetFile.Extension);

					if (!FileSystem.DoesFileExist(targetUrl))
					{
						this.RaiseCodedException(S.Get(198, "The target file {0} does not exist."), CatapultCompilerConsoleReturnCodes.TargetNotFound, targetUrl.ToFileSystemPath());
					}

					CatapultTargetFile ctf = new CatapultTargetFile(p);
					ctf.Load(targetUrl);

					// The target serves both as the file that is loaded and as the context its
					// variables are resolved in.
					string resultText = ctf.ProcessVariableText(variableText, ctf);

					// The resolved text is printed through the execution context; the method
					// returns 0 regardless of the text's content.
					this.ExecContext.LogOutput(resultText);
				}
			}

			return 0;
		}

		private int RunExporter(string projectSrc)
		{
			// Both -export and -settings are required; -export carries the project path.
			CheckStringArgument("export");
			CheckStringArgument("settings");

			bool createLog = GetBoolArgument("log", false);
			string job = GetStringArgument("job", null);
			string settings = GetStringArgument("settings", null);

			projectSrc = FileSystem.MakeAbsoluteLocalPath(projectSrc);

			Url projUrl = new Url(projectSrc, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);

			if (!FileSystem.DoesFileExist(projUrl))
			{
				DisableJob(job);
                this.RaiseCodedException(S.Get(9, "The project file {0} does not exist."), CatapultCompilerConsoleReturnCodes.ProjectFileDoesNotExist, projUrl.ToFileSystemPath() );
			}

			bool result = false;

			using (CatapultProject proj = new CatapultProject())
			{
				proj.ExecContext = this.ExecContext;
				proj.Load(projUrl);

				// Collects every export project file under the project's export folder; an empty
				// collection is reported with the requested settings name.
				UrlList templateFileList = proj.CollectCatapultFiles(proj.ExportProjectFileFolder, CatapultExportProjectFile.FilePatterns);

				if (templateFileList.Count == 0)
				{
					this.RaiseCodedException(S.Get(199, "The export project file {0} does not exist."), CatapultCompilerConsoleReturnCodes.MissingExportProjectFiles, settings);
				}

				Url exportFileUrl = null;

				// Search Export settings collection for a matching name:
				foreach (Url a in templateFileList)
				{
					var exportRelative = a.ToRelative(proj.ExportProjectFileFolder).ToString();
					var exportRelativeFile = a.ToRelativeFileName(proj.ExportProjectFileFolder);

					// Like target selection, the export file matches either its relative path or
					// its relative file name, ignoring case, and the first match wins.
					if (exportRelative.Equals(settings, StringComparison.InvariantCultureIgnoreCase)
						|| exportRelativeFile.Equals(settings, StringComparison.InvariantCultureIgnoreCase))
					{
						exportFileUrl = a;
						break;
					}
				}

				if (exportFileUrl == null)
				{
					this.RaiseCodedException(S.Get(199, "The export project file {0} does not exist."), CatapultCompilerConsoleReturnCodes.MissingExportProjectFiles, settings);
				}

				if (!FileSystem.DoesFileExist(exportFileUrl))
				{
					this.RaiseCodedException(S.Get(199, "The export project file {0} does not exist."), CatapultCompilerConsoleReturnCodes.MissingExportProjectFiles, exportFileUrl.ToFileSystemPath());
				}

				// This first copy is loaded without a project only to check that its options can
				// be created and are complete.
				var ectf = new CatapultExportProjectFile(null);
				ectf.Load(exportFileUrl);

				ExportProjectOptions testOptions = null;

				try
				{
					testOptions = ectf.CreateOptions();
				}
				catch (Exception)
				{
					DisableJob(job);
                    this.RaiseCodedException(S.Get(200, "Unable to parse export project file {0}"), CatapultCompilerConsoleReturnCodes.ExportProjectFileOptionsError, exportFileUrl.ToFileSystemPath() );
				}

				// Reads the options checked here; ExportType and the destination fields must be
				// usable before any packaging starts.
				ValidateExportProjectOptions( testOptions, exportFileUrl, job );

				IFilePackageCreator fp = null;
				InitializePackageController initController = null;

				// Single ZIP exports load the package creator from a plugin assembly and pass the
				// initializer callback to the controller.
				if (testOptions.ExportType == ExportOutputType.SinglePackageZip)
				{
					fp = LoadPackageController();
					initController = InitFilePackageController;
				}

				// The options are created again from a copy bound to the project; these are the
				// options the export actually runs with.
				CatapultExportProjectFile ectf2 = new CatapultExportProjectFile(proj);
				ectf2.Load(exportFileUrl);
				var options = ectf2.CreateOptions();

				if ((options.DestinationType == ExportProjectType.SingleContentFiles) || (options.DestinationType == ExportProjectType.MultipleContentFiles))
				{
					// The content analyzer is needed only for exports that split content files by
					// tag or condition.
					IContentAnalyzer ca = LoadContentAnalyzer(proj, this.ExecContext);
					proj.ContentAnalyzer = ca;
				}

				if (createLog)
				{
					this.AppendToLogFile = true;

					// Export logs go to general temporary files rather than the project's temp
					// folder, and the final log goes to the reports folder.
					this.ErrorsLog = Url.GenerateTemporary(string.Format("{0}{1}_", "MC_", Guid.NewGuid()), "mcentry");
					this.WarningsLog = Url.GenerateTemporary(string.Format("{0}{1}_", "MC_", Guid.NewGuid()), "mcwarning");
					this.MessagesLog = Url.GenerateTemporary(string.Format("{0}{1}_", "MC_", Guid.NewGuid()), "mcmessage");
					this.AppendLogBaseUrl = proj.ReportsFolder;
					this.LogFile = new LogFile();

					OpenLogStreams();
				}

				try
				{
					// Export exceptions are logged rather than thrown, leaving result false, which
					// becomes the ExportProjectFailed return code.
					result = ExportProjectController.ProcessExportProjectOptions(options, proj, null, fp, initController, this.ExecContext);
				}
				catch (Exception ex)
				{
					this.ExecContext.LogException("{0}: {1}", S.Get(213, "Export Project Error"), ex.Message);
				}
				finally
				{
					// The log file is written in the finally block, so it is saved even when the
					// export threw.
					if (createLog)
					{
						CreateLogFile(proj, options.DestinationName);
					}
				}
			}

			if (!result)
			{
				return CatapultCompilerConsoleReturnCodes.ExportProjectFailed;
			}

			return 0;
		}

		private void ValidateExportProjectOptions( ExportProjectOptions testOptions, Url sourcePath, string job )
		{
			// Two independent checks follow: one on the output type, one on the destination type.
			// Each failure disables the scheduled job before raising its own coded error.
			if (testOptions.ExportType == ExportOutputType.SingleTemplate)
			{
				// A single-template export needs both a template folder and a template name.
				if (testOptions.TemplateFolder == null || testOptions.TemplateFolder.IsEmpty)
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(214, "Unable to export project: The template path has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectTemplateFolderNotSet, sourcePath.ToFileSystemPath());
				}

				if (string.IsNullOrEmpty( testOptions.TemplateName ))
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(215, "Unable to export project: The template name has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectTemplateNameNotSet, sourcePath.ToFileSystemPath());
				}
			}
			else
			{
				// Every other output type needs both a destination name and a destination path.
				if (string.IsNullOrEmpty(testOptions.DestinationName))
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(216, "Unable to export project: The export destination name has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectDestinationNameNotSet, sourcePath.ToFileSystemPath());
				}

				if (string.IsNullOrEmpty(testOptions.DestinationPath))
				{
					DisableJob(job);
                    this.RaiseCodedException(S.Get(217, "Unable to export project: The export destination path has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectDestinationPathNotSet, sourcePath.ToFileSystemPath());
				}
			}

			// A single project file export needs a target path that exists on disk.
			if (testOptions.DestinationType == ExportProjectType.SingleProjectFile)
			{
				if (testOptions.TargetPath == null || testOptions.TargetPath.IsEmpty)
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(218, "Unable to export project: The export target file has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectTargetPathNotSet, sourcePath.ToFileSystemPath());
				}

				if (!testOptions.TargetPath.DoesFileExist())
				{
					DisableJob(job);
                    this.RaiseCodedException(S.Get(219, "Unable to export project: The target file set in the export project file does not exist."), CatapultCompilerConsoleReturnCodes.ExportProjectTargetPathNotFound, sourcePath.ToFileSystemPath());
				}
			}
			else if (testOptions.DestinationType == ExportProjectType.MultipleContentFiles)
			{
				if (string.IsNullOrEmpty(testOptions.ConditionTagExpression))
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(220, "Unable to export project: The conditional expression has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectConditionalExpressionNotSet, sourcePath.ToFileSystemPath());
				}
			}
			else if (testOptions.DestinationType == ExportProjectType.SingleContentFiles)
			{
				if (string.IsNullOrEmpty(testOptions.FileTagExpression))
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(221, "Unable to export project: The file tag expression has not been set in the export project file."), CatapultCompilerConsoleReturnCodes.ExportProjectFileTagExpressionNotSet, sourcePath.ToFileSystemPath());
				}
			}
			else if (testOptions.DestinationType == ExportProjectType.SelectedFiles)
			{
				// Content and project selections are counted together, so two selected project
				// files and no content files pass the check.
				var files = new UrlList();

				if (testOptions.SelectedContentFiles != null)
				{
					files.AddRange(testOptions.SelectedContentFiles);
				}

				if (testOptions.SelectedProjectFiles != null)
				{
					files.AddRange(testOptions.SelectedProjectFiles);
				}

				if (files.Count == 0)
				{
					DisableJob(job);
					this.RaiseCodedException(S.Get(222, "Unable to export project: No files have been selected to export."), CatapultCompilerConsoleReturnCodes.ExportProjectManualSelectionNoFiles, sourcePath.ToFileSystemPath());
				}
			}
		}

		#region /// Licensing wrappers ///

		/// <summary>
		/// Creates the licensing wrapper once, for this program's product.
		/// </summary>
		private void InitializeLicenseWrapper()
		{
			if (mLicenseWrapper == null)
			{
				// Created only once; the session timeout handler and this class's coded-exception
				// raiser are handed over as callbacks.
				mLicenseWrapper = CreateLicensingWrapper(ExecContext, ProductConfiguration.Brand, RegistryRoot, ProductConfiguration.Name,
					ProductConfiguration.Company, ProductConfiguration.ProductTitle, ProductConfiguration.ReleaseDate, ProductConfiguration.ProductKeyVersion,
					ProductConfiguration.TrialVersion, ProductConfiguration.TrialLength, ReportSessionTimeoutError, RaiseCodedException);
			}
		}

		private void CheckLicense()
		{
			// The wrapper is made on demand so activation commands and the normal license check
			// share one instance.
			InitializeLicenseWrapper();
			mLicenseWrapper.CheckLicense();
		}

		private async Task<int> ActivateConnector(string connectorName)
		{
			InitializeLicenseWrapper();
			// Each activation wrapper first ensures the licensing wrapper exists, then returns its
			// result code unchanged.
			return await mLicenseWrapper.ActivateConnector(connectorName);
		}

		private async Task<int> DeactivateConnector(string connectorName)
		{
			InitializeLicenseWrapper();
			return await mLicenseWrapper.DeactivateConnector(connectorName);
		}

		private async Task<int> ActivateAll()
		{
			InitializeLicenseWrapper();
			return await mLicenseWrapper.ActivateAll();
		}

		private async Task<int> DeactivateAll()
		{
			InitializeLicenseWrapper();
			return await mLicenseWrapper.DeactivateAll();
		}

		protected virtual ConsoleLicensingWrapper CreateLicensingWrapper(ExecContext logContext,
			Brand productBrand, string regRoot, string product, string company, string productTitle,
			DateTime applicationReleaseDate, string keyVersion, int trialVersion, int trialLength,
			EventHandler sessionTimeoutHandler, RaiseCodedExceptionHandler handler,
			Url publicKey = null,
			Url dataFilePath = null)
		{
			// Virtual so a subclass can supply another wrapper; the optional key and data file
			// paths default to null.
			return new ConsoleLicensingWrapper(logContext, productBrand, regRoot, product,
					company, productTitle, applicationReleaseDate, keyVersion, trialVersion, trialLength,
					sessionTimeoutHandler, handler, publicKey, dataFilePath);
		}

		#endregion

		#region /// Build wrapper ///

		private async Task<BuildStatusValues> BuildTargetAsync(BuildTargetSettings settings)
		{
			// The fresh status becomes the current one so LogEventEntry counts error IDs raised
			// during this build into it.
			BuildStatusValues buildStatus = new BuildStatusValues();
			mCurrentBuildStatus = buildStatus;

			LogLine(S.Get(5, "Compiling target {0}..."), settings.Target.Name);

			List<ITargetCompiler> compilers = null;

			try
			{
				compilers = new List<ITargetCompiler>();

				// If we're building WebHelp Mobile from the command line, the target contains multiple outputs.
				// In this case, we want to use the WebHelp Mobile Compile method which loops through all outputs and compiles them.
				if (settings.Target.IsWebHelpMobile)
				{
					// WebHelp Mobile targets can yield several compilers, one per output; other
					// targets yield at most one.
					TargetCompilerLoaderClient.CreateCompilers(settings.Target, compilers);
				}
				else
				{
					var compiler = TargetCompilerLoaderClient.CreateCompiler(settings.Target);
					if (compiler != null)
					{
						compilers.Add(compiler);
					}
				}

				if (compilers.Count == 0)
				{
					// No compiler for the target logs error 10085 and returns a status with
					// WasBuilt still false.
					LogError(settings.Target.Name, string.Format(S.Get(173, "Warning: No compiler available for target {0}"), settings.Target.Name), SharedStrings.Compiler, settings.Target.SourceUrl, settings.Target.Project, 10085);
					return buildStatus;
				}

				// First compiler only handles errors:
				bool disableErrs = settings.Target.IsWebHelpMobile;

				// The screen bounds stay empty on Mono, and compilers there keep their own bounds
				// value.
				Rectangle bounds = Rectangle.Empty;

				if (!GlobalVariables.IsRunningOnMono)
				{
					if (Screen.PrimaryScreen != null)
					{
						bounds = Screen.PrimaryScreen.Bounds;
					}
					else
					{
						// Falls back to the screen of the process's main window when no primary screen
						// is reported. On Mono the bounds stay empty and are never assigned.
						bounds = Screen.FromHandle(Process.GetCurrentProcess().MainWindowHandle).Bounds;
					}
				}

				foreach (var c in compilers)
				{
					if (!GlobalVariables.IsRunningOnMono)
					{
						c.CurrentScreenBounds = bounds;
					}

					// Each compiler shares this application's execution context and is given the
					// build settings copied from the command line.
					c.RecompileMimicMovies = settings.RecompileMimicMovies;
					c.ExecContext = this.ExecContext;
					// The compiler's log options are attached to the shared context for the
					// duration of its compile and removed again at the end of the loop body.
					c.ExecContext.LogOptions = c.LogOptions;
					c.SkipSourceControlSync = settings.SkipSourceControlSync;
					c.SkipAutoSync = settings.SkipAutoSync;
					c.IsCloudBuild = settings.IsCloudBuild;
					c.CloudBearerToken = settings.CloudBearerToken;
					c.CloudUsername = settings.CloudUsername;
					c.CloudPassword = settings.CloudPassword;
					c.CloudInstance = settings.CloudInstance;
					c.CloudGitUser = settings.CloudGitUser;
					c.CloudGitPassword = settings.CloudGitPassword;
					c.CloudBuildLanguageBranchModelsString = settings.CloudBuildLanguageBranchesString;
					c.CloudGitPrivateCertificate = settings.CloudGitPrivateKey;
					c.CloudGitPublicCertificate = settings.CloudGitPublicKey;

					// On a central instance the output is scrambled when -inTrial is passed.
					if (GlobalVariables.IsTorbeTraCentralInstance)
					{
						c.ScrambleOutput = GetBoolArgument("inTrial", false);
					}

					await c.CompileAsync();

					// The flag is changed after CompileAsync, and all compilers share the same
					// context. So for WebHelp Mobile the second compiler runs with exceptions
					// disabled, and from the third on the flag is false again.
					if (disableErrs)
					{
						c.ExecContext.DisableExceptions = true;
						disableErrs = false;
					}
					else
					{
						c.ExecContext.DisableExceptions = false;
					}

					// With ViewAfterBuild the generated output is opened after every compiler
					// finishes, if the target has an output file.
					if (settings.ViewAfterBuild)
					{
						var outputFile = settings.Target.LoadOutputFile();
						if (outputFile != null)
						{
							await c.ViewFinalTargetAsync(outputFile.GeneratedTarget);
						}
					}

					c.ExecContext.LogOptions = null;
				}
			}
			catch (OperationCanceledException)
			{
				LogError(settings.Target.Name, S.Get(234, "Build cancelled."), SharedStrings.Compiler, settings.Target.SourceUrl, settings.Target.Project, 10086);
				// Cancellation is logged and rethrown, so it ends the whole run instead of
				// counting as a failed build.
				throw; // Cancel everything.
			}
			catch (Exception ex)
			{
				// Aggregate exceptions are unwrapped first so the log shows the inner message.
				ex = ExceptionHelper.UnwrapAggregateException(ex);

				LogError(settings.Target.Name, string.Format(S.Get(6, "Build failed: {0}"), ex.Message), SharedStrings.Compiler, settings.Target.SourceUrl, settings.Target.Project, 10086);
				this.ExecContext.LastException = ex;
				buildStatus.Exceptions++;
				// The finally block still runs after this return and adds the first compiler's
				// counts to this same status object, so the caller sees those counts too.
				return buildStatus;
			}
			finally
			{
				if (compilers != null)
				{
					if (compilers.Count > 0)
					{
						// Rollup the counts from the first compiler:
						buildStatus.Warnings += compilers[0].WarningCount;
						buildStatus.Exceptions += compilers[0].ExceptionCount;
						buildStatus.IgnoredWarnings += compilers[0].IgnoredWarningsCount;

						// Each compiler is disposed and removed from the front until the list is
						// empty.
						while (compilers.Count > 0)
						{
							compilers[0].Dispose();
							compilers[0] = null;
							compilers.RemoveAt(0);
						}
					}

					compilers = null;
				}
			}

			// WasBuilt depends only on reaching this point without an exception, not on the
			// compilers' exception counts.
			buildStatus.WasBuilt = true;

			return buildStatus;
		}

		private async Task<PublishTargetStatus> PublishTargetAsync(PublishTargetSettings targetSettings)
		{
			PublishTargetStatus publishStatus = PublishTargetStatus.None;
			BuildStatusValues buildStatus = new BuildStatusValues();
			// Publishing also becomes the current status, so error IDs logged while publishing are
			// counted separately from the build.
			mCurrentBuildStatus = buildStatus;

			LogLine(string.Format(S.Get(177, "Publishing target {0}..."), targetSettings.Target.Name));

			// Lists every destination file of the project; a destination is published only if its
			// path appears here.
			UrlList destUrls = targetSettings.Project.CollectAllDestinations();
			TargetDestinationList destinationProfiles;

			if (GlobalVariables.IsTorbeTraCentralInstance)
			{
				destinationProfiles = new TargetDestinationList();
				foreach (var url in targetSettings.Project.CollectProjectDestinations())
				{
					// On a central instance the target's own list is ignored and every project
					// destination is wrapped from a pipe-joined string of URL, "true" and an empty
					// field.
					destinationProfiles.Add(new TargetDestination(string.Join("|", url, "true", "")));
				}
			}
			else
			{
				destinationProfiles = targetSettings.Target.GetDestinations();
			}

			int destinations = 0, success = 0;

			// With no destination or none marked for publishing the caller gets
			// FailNoDestinations, which it does not count as an attempt.
			if ((destinationProfiles.Count == 0) || destinationProfiles.All(x => !x.Publish))
			{
				LogError(targetSettings.Target.Name, S.Get(11, "Publish skipped: No destination selected."), SharedStrings.Publisher, targetSettings.Target.SourceUrl, targetSettings.Target.Project, 140001);
				return PublishTargetStatus.FailNoDestinations;
			}

			// The whole output folder is collected recursively once and passed to every
			// destination.
			UrlList files = FileSystem.Shared.CollectFiles(targetSettings.Target.OutputFolder, "*.*", FileTreeOperation.Recursive);

			if (files.Count == 0)
			{
				LogError(targetSettings.Target.Name, S.Get(12, "Publish skipped: Output folder is empty."), SharedStrings.Publisher, targetSettings.Target.SourceUrl, targetSettings.Target.Project, 140002);
				return PublishTargetStatus.FailNoOutput;
			}

			// Build a complete destinations profile list including searches
			var destinationProfilesWithSearches = new List<TargetDestination>();
			foreach (var dest in destinationProfiles.Where(d => d.Publish))
			{
				destinationProfilesWithSearches.Add(dest);
				// A destination with a search destination also publishes the search destination,
				// once per language, unless that search destination is already in the list.
				if (dest.SearchDestination != null
					&& !destinationProfilesWithSearches.Any(x => x.Destination == dest.SearchDestination))
				{
					// Languages are walked in reverse because each is inserted at index 0: for en
					// and fr, fr is inserted first and en second, giving en, fr, then the
					// destination itself.
					foreach (var language in (targetSettings.Target.TranslateOutput ? targetSettings.Target.TargetLanguages : new List<string> {null}).ReverseFast())
					{
						if (targetSettings.Target.GetTargetLanguage(true) == language
							|| CheckMultilingualElasticsearchGuid(targetSettings.Target, language))
						{
							destinationProfilesWithSearches.Insert(0, new TargetDestination(targetSettings.Target.Project.BaseUrl, targetSettings.Target.Project.DestinationFolder, dest.SearchDestinationPath, dest.Publish, null, null, false, language));
						}
						else
						{
							// An Elasticsearch target whose language projects use different GUIDs
							// stops the whole publish with Fail before anything is sent.
							string message = S.Get(233, "Publish failed: Multilingual Elasticsearch targets must all use the same target GUID (globally unique identifier).");
							LogError(targetSettings.Target.Name, message, SharedStrings.Publisher, targetSettings.Target.SourceUrl, targetSettings.Target.Project, 140006);
							return PublishTargetStatus.Fail;
						}
					}
				}
			}

			foreach (var destinationProfile in destinationProfilesWithSearches)
			{
				// Every destination is counted, even those skipped below, so a skipped destination
				// makes the result Fail.
				destinations++;

				var destProfileUrl = destinationProfile.DestinationPath;

				if (!destUrls.Contains(destProfileUrl))
				{
					// skipping because destination file doesn't exist
					LogError(targetSettings.Target.Name, string.Format(S.Get(201, "Publish failed: Destination file not found: {0}"), destProfileUrl.ToString()), SharedStrings.Publisher, targetSettings.Target.SourceUrl, targetSettings.Target.Project, 140003);
					continue;
				}

				var destProfile = targetSettings.Project.TryLoadDestination(destProfileUrl);

				if (destProfile == null)
				{
					LogError(targetSettings.Target.Name, string.Format(S.Get(181, "Publish failed: Unable to load destination file: {0}"), destProfileUrl.ToString()), SharedStrings.Publisher, targetSettings.Target.SourceUrl, targetSettings.Target.Project, 140004);
					continue;
				}

				try
				{
					// The language override makes the target resolve language-specific values for
					// this destination and is cleared in the finally block even if publishing
					// throws.
					targetSettings.Target.LanguageOverride = destinationProfile.Language;

					PublishSettings publishSettings = new PublishSettings()
					{
						Project = targetSettings.Project,
						Target = targetSettings.Target,
						RemoteProcess = targetSettings.RemoteProcess,
						CloudUsername = targetSettings.CloudUsername,
						CloudPassword = targetSettings.CloudPassword,
						CloudApiUrl = targetSettings.CloudApiUrl,
						CloudBearerToken = targetSettings.CloudBearerToken,
						DestinationFile = destProfile,
						DestinationUrl = destProfileUrl,
						Files = files,
						Language = destinationProfile.Language,
						CloudConnector = targetSettings.CloudConnector
					};

					success += await PublishAsync(publishSettings);
				}
				finally
				{
					targetSettings.Target.LanguageOverride = null;
				}
			}//end foreach destination

			// Success requires every destination to succeed: three destinations with one missing
			// file give 3 against 2, so the status is Fail.
			if (destinations == success)
			{
				publishStatus = PublishTargetStatus.Success;
			}
			else
			{
				publishStatus = PublishTargetStatus.Fail;
			}

			return publishStatus;
		}

		// Returns the number of successful publishes. If the target has different output depending on the output language, this can be up to the number of languages put in totalLanguages, but typically this is just the publish success count (0 or 1)
		private async Task<int> PublishAsync(PublishSettings publishSettings)
		{
			// PublishAsync returns 1 when the send completes and 0 when credentials are missing or
			// sending throws; PublishTargetAsync adds these up per destination.
			var searchDestination = publishSettings.Target.GetSearchDestinationFile(publishSettings.DestinationUrl);
			Publisher p = Publisher.Create(publishSettings.DestinationFile.PublishType);
			// A language-specific publish sends the language subfolder of the output; otherwise
			// the output folder itself is sent.
			IUrl publishFolder = publishSettings.Language != null ? publishSettings.Target.OutputFolder.AddFolder(publishSettings.Language)
				: publishSettings.Target.OutputFolder;

			// Overwriting everything is the opposite of publishing only changed files.
			p.OverwriteAllFiles = !publishSettings.DestinationFile.PublishChangedOnly;
			p.RemoveStaleFiles = publishSettings.DestinationFile.RemoveStaleFiles;
			p.Host = publishSettings.DestinationFile.Host;
			p.Directory = publishSettings.DestinationFile.Directory;
			p.AnonymousLogin = publishSettings.DestinationFile.AnonymousLogin;
			p.BasicLogin = publishSettings.DestinationFile.BasicLogin;
			p.Port = publishSettings.DestinationFile.Port;
			p.SourceFolder = publishFolder;
			p.ProjectFolder = publishSettings.Project.SourceUrl.ToFolder();
			p.Files = publishSettings.Files;
			p.UploadLogFile = publishSettings.DestinationFile.UploadLogFile;
			p.Target = publishSettings.Target;
			p.ConnectionMode = publishSettings.DestinationFile.ConnectionMode;
			p.ExecContext = ExecContext;
			p.Url = publishSettings.DestinationFile.Url;
			p.SearchDestinationFileName = searchDestination?.NameWithoutExtension;
			p.SearchDestinationUrl = searchDestination != null ? publishSettings.Target.Project.TryLoadDestination(searchDestination)?.Url : null;
			p.BearerTokenValue = publishSettings.CloudBearerToken;
			p.InitializeFileTransporter(publishSettings.DestinationFile.PublishType);
			Dictionary<string, string> connectionSettings = publishSettings.DestinationFile.GetSettings();

			// Stored credentials are looked up only outside a central instance, for SQL database
			// destinations or publishers that use stored credentials, and only when login is not
			// anonymous.
			if (GlobalVariables.IsTorbeTraCentralInstance == false &&
				(p.Method == PublishMethod.SqlDatabase
				 || p.UsesStoredCredentials))
			{
				if (!p.AnonymousLogin)
				{
					var safe = new PasswordSafe(Publisher.SafeRegistryFolder, publishSettings.DestinationFile.GetDestinationRegistry());
					var host = p.Host;
					var directory = p.Directory;

					// For SQL database destinations the database name stands in for the host in
					// credential lookups.
					if (p.Method == PublishMethod.SqlDatabase)
						host = publishSettings.DestinationFile.Database;

					var registry = publishSettings.DestinationFile.GetDestinationRegistry();
					try
					{
						safe.Load(registry);
						string user, password;

						// Command-line credentials are tried first, by host, port and directory.
						var cmdCred = LookupCommandLineCredential(p, host);

						// Client credentials put the client id and secret into the user and
						// password slots and mark the publisher to use them as such.
						if (cmdCred?.IsClientCredentials == true)
						{
							p.UsesClientCredentials = true;
							user = cmdCred.ClientId;
							password = cmdCred.ClientSecret;
						}
						else
						{
							user = cmdCred?.User;
							password = cmdCred?.Password;

							// We typically don't want to prompt for a user name (which may be different for every project),
							// but if the user name is specified and the password is not, we'll do a lookup with the user and
							// host, which will prompt if the credential is not found.
							if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(password))
							{
								// The password safe is asked only when the command line supplied
								// neither a user nor a password.
								safe.LookupCredential(host, p.CredentialDirectory, ref user, ref password);
							}
						}

						// Missing credentials fail the destination, except for SQL database and
						// SFTP publishers, which go on with what they have.
						if ((string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
							&& p.Method != PublishMethod.SqlDatabase && p.Method != PublishMethod.Sftp)
						{
							LogError(publishSettings.Target.Name, string.Format(S.Get(183, "Publish failed: Unable to load credentials for server: {0}"), p.Host), SharedStrings.Publisher, publishSettings.DestinationFile.SourceUrl, publishSettings.DestinationFile.Project, 140005);
							return 0;
						}

						// override with values from settings file
						p.User = user;
						p.Password = password;
						p.CredentialsRegistryPath = registry.RootKey.Name;

						// A host override from the command-line credentials replaces the
						// destination's host.
						if (cmdCred?.HostOverride != null)
						{
							p.Host = cmdCred.HostOverride;
						}
					}
					finally
					{
						// The destination's registry key is disposed whether or not the lookup
						// succeeded.
						registry?.Dispose();
					}
				}
			}

            if (GlobalVariables.IsTorbeTraCentralInstance)
            {
                ConnectorModel connector = publishSettings.CloudConnector;

                // On a central instance the connector's JSON settings supply the user, the
                // password, the host, the connection mode and the method.
                var settings = JsonConvert.DeserializeObject<ConnectorSettingsModel>(connector.Settings);

                if (settings.Properties.TryGetValue("Username", out string username))
                {
                    p.User = username;
                }

                if (settings.Secrets?.TryGetValue("Password", out var password) ?? false)
                {
                    p.Password = password;
                }

                // The connector address is parsed with an http prefix only to split off its host
                // and port.
                Url uri = new Url($"http://{connector.Url}", UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);

                p.Host = uri.Host;
                p.AnonymousLogin = false;

                if (settings.Properties.TryGetValue("ConnectionMode", out string connectionMode)
                    && Enum.TryParse(connectionMode, out PublishConnectionModes connectionModes))
                {
                    p.ConnectionMode = connectionModes;
                }

                // The connection type's name is matched to a publish method ignoring case; unknown
                // names leave the method unchanged.
                if (Enum.TryParse(connector.ConnectionType.ToString(), true, out PublishMethod method))
                {
                    p.Method = method;
                }

                // SFTP uses port 22; every other method takes the port from the parsed connector
                // address.
                p.Port = p.Method == PublishMethod.Sftp ? 22 : uri.Port;

                // Connector properties are copied into the connection settings first and secrets
                // second, so a secret replaces a property that has the same key.
                foreach( var key in settings.Properties?.Keys ?? Enumerable.Empty<string>() )
                {
                    connectionSettings[key] = settings.Properties[key];
                }

                foreach( var key in settings.Secrets?.Keys ?? Enumerable.Empty<string>() )
                {
                    connectionSettings[key] = settings.Secrets[key];
                }
            }
            else
            {
                // Outside a central instance, central destinations take the cloud login, API URL
                // and remote process from the command line.
                if (p.Method == PublishMethod.Central)
                {
                    p.User = publishSettings.CloudUsername;
                    p.Password = publishSettings.CloudPassword;
                    p.CentralApiUrl = publishSettings.CloudApiUrl;
                    p.RemoteProcess = publishSettings.RemoteProcess;
                }
            }

            // The transporter receives the destination's settings merged with any connector values
            // before sending.
            p.FileTransporter.ApplySettings( connectionSettings );

            try
			{
				await p.SendAsync();
				LogLine(S.Get(185, "Publish complete."));
			}
			catch (Exception e)
			{
				// The inner exception's message is appended so wrapped transport errors remain
				// visible in the log.
				var errorMessage = $"{e.Message} {e.InnerException?.Message}";
				LogError(publishSettings.Target.Name, string.Format(S.Get(187, "Publish failed: {0}"), errorMessage), SharedStrings.Publisher, publishSettings.DestinationFile.SourceUrl, publishSettings.DestinationFile.Project, 140006);
				return 0;
			}

			return 1;
		}

		private static CommandLineCredential LookupCommandLineCredential( Publisher p, string host )
		{
			// The credential directory is tried only when it differs from the publisher's
			// directory and the first lookup found nothing.
			var credential = CommandLineCredentials.Lookup( host, p.ComputedPort, p.Directory );

			if( credential == null && p.CredentialDirectory != p.Directory )
			{
				credential = CommandLineCredentials.Lookup( host, p.ComputedPort, p.CredentialDirectory );
			}
			return credential;
		}

		private bool CheckMultilingualElasticsearchGuid(CatapultTargetFile target, string outputLanguage)
		{
			// Targets that are not Elasticsearch targets pass automatically.
			if (target.IsElasticsearch)
			{
				var source = target.Project;
				var projectUrl = target.GetProjectForTargetLanguage(outputLanguage)?.ToAbsolute(source.SourceUrl);
				if (projectUrl != null)
				{
					var project = projectUrl;
					// For a "liprj" project the first "*.flprj" file in its Target subfolder is
					// loaded instead.
					if (projectUrl.Extension == "liprj")
					{
						var projectFolder = projectUrl.ToFolder().AddFolder("Target");
						project = FileSystem.FindFirstFile(projectFolder, "*.flprj");
					}
					using (var outProj = new CatapultProject())
					{
						outProj.Load(project);
						// The same target is looked up in the language project by swapping the
						// source project's folder prefix for the language project's folder.
						var inputUrl = target.SourceUrl.ToReplacedPrefix(source.SourceUrl.ToFolder(), outProj.SourceUrl.ToFolder());
						var outTarget = outProj.LoadTarget(inputUrl, false);
						// A missing target in the language project counts as a mismatch, since a
						// null GUID base differs from the source's unless that one is null too.
						return outTarget?.ESGuidBase == target.ESGuidBase;
					}
				}
			}

			// Also reached when the target has no project for that language.
			return true;
		}

		private void LogError(string target, string message, string subSystem, IUrl file = null, CatapultProject project = null, int errorID = -1)
		{
			// The optional timestamp is added once and the same text is used for both the short
			// and the long message.
			string error = CompilerSettings.Shared.UseLogTimestamps ? CompilerSettings.AddTimeStampToMessage(message) : message;

			LogEntry entry = new LogEntry
			{
				ErrorID = errorID,
				Target = target,
				Message = error,
				LongMessage = error,
				Subsystem = subSystem,
				File = GetFilePathForLog(file, project)
			};

			ExecContext.LogException(entry);
		}

		private void LogWarning(string target, string message, string subSystem, IUrl file = null, CatapultProject project = null, int errorID = -1)
		{
			// Same shape as LogError but passed to the warning channel of the execution context.
			string warning = CompilerSettings.Shared.UseLogTimestamps ? CompilerSettings.AddTimeStampToMessage(message) : message;

			LogEntry entry = new LogEntry
			{
				ErrorID = errorID,
				Target = target,
				Message = warning,
				LongMessage = warning,
				Subsystem = subSystem,
				File = GetFilePathForLog(file, project)
			};

			ExecContext.LogWarning(entry);
		}

		private string GetFilePathForLog(IUrl file, CatapultProject project)
		{
			// Paths are formatted relative to the project base, differently for cloud builds
			// according to mIsCloudBuild.
			return CompilerLogPaths.Format(file, project?.BaseUrl, mIsCloudBuild);
		}

		protected override void LogLine(string format, params object[] args)
		{
			var message = format;

			// Formatting happens only when arguments are given, so a message containing braces but
			// no arguments is printed as is instead of making string.Format throw.
			if (null != args && args.Length > 0)
			{
				message = string.Format(format, args);
			}

			LogLine(message);
		}

		private void LogLine(string message)
		{
			// Every line goes to the "Output" tab, with a timestamp when the compiler settings ask
			// for one.
			ExecContext.LogLine("Output", CompilerSettings.Shared.UseLogTimestamps ? CompilerSettings.AddTimeStampToMessage(message) : message);
		}

		private void DisableJob(string job)
		{
			// Without a -job value there is nothing to disable.
			if (null == job) return;

			ServiceController[] services = ServiceController.GetServices();

			foreach (ServiceController svc in services)
			{
				// Scheduled tasks are touched only while the Task Scheduler service, named
				// "Schedule", is running.
				if (svc.ServiceName == "Schedule" && svc.Status == ServiceControllerStatus.Running)
				{
					using (ScheduledTasks worker = new ScheduledTasks())
					{
						var jobNames = worker.GetTaskNames();

						foreach (string jobName in jobNames)
						{
							// Only scheduled tasks whose name starts with "TorbeTra" and contains
							// the job name have all their triggers disabled. Tasks are saved but
							// not deleted.
							if (jobName.StartsWith("TorbeTra") && jobName.Contains(job))
							{
								TaskSchedulerKit.Task task = worker.OpenTask(jobName);

								foreach (Trigger trigger in task.Triggers)
								{
									trigger.Disabled = true;
								}

								task.Save();
								task.Close();
							}
						}
					}
				}

				// Every service controller returned by GetServices is closed, matching or not.
				svc.Close();
			}
		}

		public void ShutdownLicenseController()
		{
			if (mLicenseWrapper != null)
			{
				// Does nothing when no licensing wrapper was ever created.
				mLicenseWrapper.ShutdownLicenseController();
			}
		}

		private void ReportSessionTimeoutError(object sender, EventArgs args)
		{
			this.ExecContext.LogException(S.Get(196, "The floating session has timed out. Madbuild was unable to maintain a connection to the server."));
			// The process ends here through Environment.Exit, so the running build does not return
			// to RunCompilerAsync.
			Environment.Exit(2009);
		}

		#endregion

		protected override string GetAppendedEntry(LogEntry e)
		{
			// The entry becomes one XML element whose attributes hold the file, the message, the
			// position, the subsystem, the target and the error ID.
			XmlNode logEntryNode = (new XmlNodeCreator("LogEntry")).Node;
            IUrl entryFileUrl = null;

			if (e.File != null)
			{
                IUrl targetBaseUrl = null;
                Url absoluteFileUrl = new Url(targetBaseUrl, e.File);

                // With a custom log destination the file stays absolute; with Reports it is made
                // relative to the reports folder; otherwise it is made relative to the per-target
                // base or, when that is null, the general base.
                if (CompilerSettings.Shared.LogDestination == LogDestination.Custom)
                {
                    entryFileUrl = absoluteFileUrl;
                }
                else if (CompilerSettings.Shared.LogDestination == LogDestination.Reports)
				{
					entryFileUrl = absoluteFileUrl.ToRelative(ReportsFolderBaseUrl);
				}
				else
				{
				    targetBaseUrl = AppendLogTargetBaseUrl ?? AppendLogBaseUrl;
					entryFileUrl = absoluteFileUrl.ToRelative(targetBaseUrl);
				}

				logEntryNode.SetAttribute("File", entryFileUrl.ToString());
			}

			logEntryNode.SetAttribute("Message", e.Message);
			logEntryNode.SetAttribute("LineIndex", e.LineIndex);
			logEntryNode.SetAttribute("CharIndex", e.CharIndex);
			logEntryNode.SetAttribute("Subsystem", e.Subsystem);
			logEntryNode.SetAttribute("Target", e.Target);
			logEntryNode.SetAttribute("ErrorID", e.ErrorID);

			return logEntryNode.OuterXml;
		}

		#region /// Event override ///

		public override void InitExecContext( CancellationToken cancellationToken )
		{
			// Called once from RunAsync; the base context must exist before the handlers can be
			// attached.
			base.InitExecContext( cancellationToken );
			this.ExecContext.LogEntryEvent2 += this.LogEventEntry;
			this.ExecContext.IncProgressEvent += new ExecContext.IncProgressDelegate(ExecContext_IncProgressEvent);
			this.ExecContext.IncProgress2Event += new ExecContext.IncProgressDelegate(ExecContext_IncProgress2Event);
			this.ExecContext.SetProgressEvent += new ExecContext.SetProgressDelegate(ExecContext_SetProgressEvent);
			this.ExecContext.SetProgress2Event += new ExecContext.SetProgressDelegate(ExecContext_SetProgress2Event);
		}

		private async void ExecContext_IncProgressEvent(int d)
		{
			// Handlers are async void, so each progress event pings the client and sends on its
			// own; errors from sending are swallowed.
			if (mNotificationClient != null &&
				(await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.IncProgressAsync(mBuildInfo, d);
				}
				catch { }
			}
		}

		private async void ExecContext_IncProgress2Event(int d)
		{
			if (mNotificationClient != null &&
				(await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.IncProgress2Async(mBuildInfo, d);
				}
				catch { }
			}
		}
		
		private async void ExecContext_SetProgressEvent(int v, int max)
		{
			if (mNotificationClient != null &&
				(await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.SetProgressAsync(mBuildInfo, v, max);
				}
				catch { }
			}
		}

		private async void ExecContext_SetProgress2Event(int v, int max)
		{
			if (mNotificationClient != null &&
				(await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.SetProgress2Async(mBuildInfo, v, max);
				}
				catch { }
			}
		}

		private async void LogEventEntry(string tab, LogEntry e)
		{
			if (this.mCurrentBuildStatus == null)
			{
				return;
			}

			// Entries without an error ID keep the default of -1 and are neither counted nor
			// forwarded.
			if (e.ErrorID == -1)
			{
				return;
			}

			lock (mBuildSync)
			{
				// A missing key is added with zero first, so the increment below gives 1 for the
				// first occurrence of an ID.
				if (!mCurrentBuildStatus.ErrorCount.ContainsKey(e.ErrorID))
				{
					mCurrentBuildStatus.ErrorCount.TryAdd(e.ErrorID, 0);
				}

				mCurrentBuildStatus.ErrorCount[e.ErrorID]++;
			}

			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					LogMessageType type = LogMessageType.Message;

					if (!string.IsNullOrEmpty(tab))
					{
						// "warnings" is checked before "error", and any other tab name is sent as
						// a plain message.
						if (tab.ContainsIgnoreCase("warnings"))
						{
							type = LogMessageType.Warning;
						}
						else if (tab.ContainsIgnoreCase("error"))
						{
							type = LogMessageType.Error;
						}
					}

					// Verbose logging sends the whole entry; otherwise only its message text goes
					// out as a compile status.
					if (mSendLogMessages)
					{
						await mNotificationClient.LogAsync(mBuildInfo, e, type);
					}
					else
					{
						await mNotificationClient.LogCompileStatusAsync(mBuildInfo, e.Message, type);
					}
				}
				catch { }
			}
		}

		#endregion

		private void CreateLogFile(CatapultProject proj, ProcessTarget target, string logFilePath, bool isCloudBuild, bool logSave = true)
		{
			string logFileName = null;
			DateTime currentTime = DateTime.Now;
			string targetRelative = string.Format("{0}.{1}", target.Name, CatapultTargetFile.Extension);
			// The target is loaded again only for its name and paths; when it cannot be loaded,
			// the process target name is used for all three.
			var ctf = proj.LoadTarget(targetRelative);
			string targetFileName = null;
			string targetRelativePath = null;
			string absoluteTargetFileName = null;

			if (ctf != null)
			{
				targetFileName = ctf.SourceUrl.GetFileName();
				targetRelativePath = ctf.SourceUrl.ToRelative(proj.TargetFolder).ToString();
				absoluteTargetFileName = ctf.SourceUrl.ToRelativeFileName(proj.TargetFolder);
			}
			else
			{
				targetFileName = target.Name;
				targetRelativePath = target.Name;
				absoluteTargetFileName = target.Name;
			}

			logFileName = string.Format("{0}.{1}", targetFileName, LogFile.Extension);

			// An explicit -logFile wins; with several targets each one deletes and rewrites that
			// same file, so only the last target's log remains.
			if (string.IsNullOrEmpty(logFilePath))
			{
				if (LogDestination.Reports == CompilerSettings.Shared.LogDestination)
				{
					AppendLogFile = proj.ReportsFolder.AddFile(logFileName);
				}
				else if (CompilerSettings.Shared.LogDestination == LogDestination.Target)
				{
					AppendLogFile = AppendLogTargetBaseUrl.AddFile(logFileName);
				}
				else if (CompilerSettings.Shared.LogDestination == LogDestination.Custom)
				{
					var customLogTargetLocation = new Url(CompilerSettings.Shared.CustomLogDestinationPath, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
					AppendLogFile = customLogTargetLocation.AddFile(logFileName);
				}
				else
				{
					// The fallback destination is a folder named after the target's relative file
					// name inside the project output folder.
					AppendLogFile = proj.OutputFolder.AddFolder(absoluteTargetFileName).AddFile(logFileName);
				}
			}
			else
			{
				AppendLogFile = new Url(logFilePath, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			}

			if (logSave)
			{
				// Cloud builds report the log path relative to the project base.
				LogLine(S.Get(18, "Saving log to \"{0}\""), isCloudBuild ? AppendLogFile.ToRelative(proj.BaseUrl).ToFileSystemPath() : AppendLogFile.ToFileSystemPath());
			}

			// The streams are closed before the temporary files are read so no writer still holds
			// them open.
			CloseLogStreams();

			LogFile logFile = new LogFile();

			string appName = null;

			if (isCloudBuild)
			{
				appName = $"Flare Online v{ProductConfiguration.AssemblyVersion}";
			}
			else
			{
				appName = ProductConfiguration.ProductTitle;
			}

			logFile.Document.DocumentElement.SetAttribute("Description", string.Format(S.Get(228, "{1} Generated {0}"), targetRelativePath, appName));
			logFile.Document.DocumentElement.SetAttribute("Date", currentTime);

			ISourceControlProject scProj = proj as ISourceControlProject;

			if (null != scProj)
			{
				// Source control details are added only for local builds of projects that support
				// source control.
				if (!isCloudBuild)
				{
					logFile.SetSourceControlInfo(scProj);
				}
			}

			XmlNode infoNode = logFile.Document.DocumentElement.AcquireChild(logFile.MessageNodeName);
			XmlNode warningsNode = logFile.Document.DocumentElement.AcquireChild(logFile.WarningsNodeName);
			XmlNode errorsNode = logFile.Document.DocumentElement.AcquireChild(logFile.ErrorsNodeName);

			if (MessagesLog.DoesFileExist())
			{
				// Messages are plain text and go in as InnerText, which escapes them; warnings and
				// errors are XML fragments from GetAppendedEntry and go in as InnerXml.
				infoNode.InnerText = FileSystem.Shared.TryReadStringFromDisk(MessagesLog);
			}

			if (WarningsLog.DoesFileExist())
			{
				warningsNode.InnerXml = FileSystem.Shared.TryReadStringFromDisk(WarningsLog);
			}

			if (ErrorsLog.DoesFileExist())
			{
				errorsNode.InnerXml = FileSystem.Shared.TryReadStringFromDisk(ErrorsLog);
			}

			// Any existing log is deleted first; if the XML save then throws, the raw XML text is
			// written instead.
			FileSystem.Shared.TryDeleteFile(AppendLogFile);

			try
			{
				logFile.Document.Save(AppendLogFile);
			}
			catch
			{
				FileSystem.Shared.TryWriteToDisk(logFile.Document.OuterXml, AppendLogFile);
			}

			// The three temporary files are removed after the merge, whether they came from the
			// project temp folder or from explicit paths.
			FileSystem.Shared.TryDeleteFile(ErrorsLog);
			FileSystem.Shared.TryDeleteFile(WarningsLog);
			FileSystem.Shared.TryDeleteFile(MessagesLog);
		}

		private void CreateLogFile(CatapultProject project, string exportFileName)
		{
			DateTime currentTime = DateTime.Now;
			// The export log name combines the export name, the long date and the short time.
			string logFileName = string.Format("{0} - {1} [{2}].{3}"
				, exportFileName
				, currentTime.ToLongDateString()
				, currentTime.ToShortTimeString()
				, LogFile.Extension);

			// Colons are replaced with dots so the time can appear in a file name, turning a time
			// like 3:45 into 3.45.
			logFileName = logFileName.Replace(":", ".");

			AppendLogFile = project.ReportsFolder.AddFile(logFileName);

			LogLine(S.Get(18, "Saving log to \"{0}\""), AppendLogFile.ToFileSystemPath());

			CloseLogStreams();

			LogFile logFile = new LogFile();

			logFile.Document.DocumentElement.SetAttribute("Description", string.Format("MadBuild Export {0}", exportFileName));
			logFile.Document.DocumentElement.SetAttribute("Date", currentTime);

			XmlNode infoNode = logFile.Document.DocumentElement.AcquireChild(logFile.MessageNodeName);
			XmlNode warningsNode = logFile.Document.DocumentElement.AcquireChild(logFile.WarningsNodeName);
			XmlNode errorsNode = logFile.Document.DocumentElement.AcquireChild(logFile.ErrorsNodeName);

			if (MessagesLog.DoesFileExist())
			{
				infoNode.InnerText = FileSystem.Shared.TryReadStringFromDisk(MessagesLog);
			}

			if (WarningsLog.DoesFileExist())
			{
				warningsNode.InnerXml = FileSystem.Shared.TryReadStringFromDisk(WarningsLog);
			}

			if (ErrorsLog.DoesFileExist())
			{
				errorsNode.InnerXml = FileSystem.Shared.TryReadStringFromDisk(ErrorsLog);
			}

			// Unlike the build log, this save has no fallback write if it throws.
			logFile.Document.Save(AppendLogFile);

			FileSystem.Shared.TryDeleteFile(ErrorsLog);
			FileSystem.Shared.TryDeleteFile(WarningsLog);
			FileSystem.Shared.TryDeleteFile(MessagesLog);
		}

		private IFilePackageCreator LoadPackageController()
		{
			IUrl filePackagePlugin = new Url("app:TELTATRO.FilePackageKit.dll", UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);

			if (filePackagePlugin.DoesFileExist())
			{
				string typeName = "FilePackageCreator";
				string typeNamespace = "TELTATRO.FilePackageKit";
				string type = typeNamespace + "." + typeName;

                // The package creator type is created by reflection through its parameterless
                // constructor from the plugin next to the application.
                return (IFilePackageCreator)Assembly.LoadFrom( filePackagePlugin.ToFileSystemPath() ).GetType( type ).GetConstructor( new Type[0] ).Invoke( new object[0] );
			}
			else
			{
				// A missing plugin stops the export with an exception naming the expected path.
				throw new AppKitException(S.Get(203, "Missing dll: ") + filePackagePlugin.ToFileSystemPath());
			}
		}

		private void InitFilePackageController(CatapultProject project, IFilePackageCreator p)
		{
			// A null project leaves the creator as it is.
			if (null == project)
			{
				return;
			}

			p.SourceUrl = project.SourceUrl;
			p.OriginalUrl = project.SourceUrl;
			p.PackageFileType = S.Get(204, "Flare Project Package");
			p.PackageExtension = CatapultProject.PackageExtension;
			// The package holds the Content and Project folders and leaves out user settings
			// files.
			p.RootFolders.Add("Content");
			p.RootFolders.Add("Project");
			p.ExcludeFilesPattern = "*.fluser";

			// Rebase user data into the package's project folder and rename it so it can later be copied over the user/data folder.
			// This causes the original file to be deleted. If needed, we could make a copy with the user ID intact so local user settings are retained.
			IUrl currentUserOutfile = project.CurrentUserUrl.ToRelative(p.SourceUrl.ToFolder());
			IUrl usersFolderOutfile = project.UsersFolder.AddFile("UserData", "fluserzip").ToRelative(p.SourceUrl.ToFolder());

			// The current user's data file is copied into the package as user data under the users
			// folder.
			p.CopyFiles.Add(currentUserOutfile, usersFolderOutfile);

			// if project is bound to source control, remove the sc bindings
			if (project.HasSourceControl())
			{
				LogLine(S.Get(205,"The project you are zipping is current bound to source control. MadBuild will remove the binding from the zipped copy of the project."));

				var tempFolder = Url.GenerateTemporaryDirectory();
				Url projectFile = null;

				// The whole project folder is copied to a new temporary folder so the source
				// control binding can be removed from the copy and not from the project.
				FileSystem.Shared.TryCopyContents(FileCopy.Overwrite, p.SourceUrl.ToFolder(), tempFolder, "*.*", "", FileTreeOperation.Recursive, FolderCopy.IncludeSubfolders);

				foreach (var file in FileSystem.Shared.CollectFiles(tempFolder, "*", FileTreeOperation.Recursive))
				{
					// Files are looked up by name directly under the temporary folder, and the
					// last "flprj" file found becomes the project file.
					var tempFile = tempFolder.AddFile(file.Name);

					if (tempFile.HasExtensionIn("flprj"))
					{
						projectFile = tempFile as Url;
					}
				}

				if (null != projectFile)
				{
					var tempProj = new CatapultProject();
					tempProj.Load(projectFile);
					tempProj.RemoveSourceControl(true);
					tempProj.Save();

					// The package is built from the unbound copy, while OriginalUrl still points
					// at the real project.
					p.SourceUrl = projectFile;
				}
			}
		}

		private IContentAnalyzer LoadContentAnalyzer(CatapultProject project, ExecContext context)
		{
			string typeNamespace = "TELTATRO.ContentAnalyzerKit";
			string typeName = "ContentAnalyzer";
			string theType = typeNamespace + "." + typeName;
			Url dllPath = new Url("app:" + typeNamespace + ".dll", UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);

			if (!dllPath.DoesFileExist())
			{
				// A missing analyzer returns null when missing assemblies are allowed; the caller
				// then assigns that null to the project.
				if( GlobalVariables.DisableMissingAssemblyExceptions )
				{
					return null;
				}

				throw new ArgumentException(S.Get(206, "Missing DLL:"), dllPath.ToFileSystemPath());
			}

			// The analyzer is created by reflection, then attached to the project and the context
			// before Connect is called.
			IContentAnalyzer ca = (IContentAnalyzer)Assembly.LoadFrom(dllPath.ToFileSystemPath()).GetType(theType).GetConstructor(new Type[0]).Invoke(null);
			ca.AttachProject(project);
			ca.ExecContext = context;
			ca.Connect();

			return ca;
		}

		#region --- Notification ---

		private async Task BuildStartedAsync()
		{
			// Every notification helper has the same shape: skip when there is no client or the
			// ping fails, and swallow any exception from the call itself.
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.BuildStartAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task BuildCompletedAsync(string outputPath, int buildWarnings, int buildErrors, int ignoredWarnings)
		{
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.BuildCompleteAsync(mBuildInfo, outputPath, buildWarnings, buildErrors, ignoredWarnings);
				}
				catch { }
			}
		}

		private async Task BuildFailedAsync(int buildWarnings, int buildErrors, int ignoredWarnings)
		{
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{

					// Failed builds report no output path, unlike BuildCompletedAsync.
					await mNotificationClient.BuildFailedAsync(mBuildInfo, null, buildWarnings, buildErrors, ignoredWarnings);
				}
				catch { }
			}
		}

		private async Task PublishStartedAsync()
		{
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.PublishStartAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task PublishCompletedAsync()
		{

			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.PublishCompleteAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task PublishFailedAsync()
		{
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.PublishFailedAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task BatchBuildStartedAsync()
		{
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{

					// Sent once before the first target of a batch, while mBuildInfo has no target
					// set.
					await mNotificationClient.BatchBuildStartAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task BatchBuildCompletedAsync()
		{

			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.BatchBuildCompleteAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task TargetStartedAsync()
		{
			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					// Marks the start of a target that has Build or Publish set, after mBuildInfo
					// holds its path.
					await mNotificationClient.TargetStartAsync(mBuildInfo);
				}
				catch { }
			}
		}

		private async Task TargetCompletedAsync()
		{

			if (mNotificationClient != null
				&& (await mNotificationClient.PingAsync()))
			{
				try
				{
					await mNotificationClient.TargetCompleteAsync(mBuildInfo);
				}
				catch { }
			}
		}

		#endregion

		private void InitializeSharePointFileSystem()
		{
			// When the loader returns a provider, it replaces the shared file system for
			// everything that follows.
			IControlProvider spFs = AppComponentLoader.TryLoadSharePointFileSystem();

			if (null != spFs)
			{
				FileSystem.Shared = (FileSystem)spFs;
			}
		}

		protected override void InitializeWebUrlPaths()
		{
			base.InitializeWebUrlPaths();
		}

		protected virtual void SetVectorImageManagerInstance()
		{
			// noops
		}

		private void InitializeLocalPaths()
		{
			LogLine(S.Get(229, "Initialize local paths"));

			var codeBaseFolder = new Url(Assembly.GetExecutingAssembly().Location, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			Url executablePath = null;

			// When the executing assembly is a dll, its folder is used; otherwise the assembly
			// location itself is used.
			if (codeBaseFolder.Extension.EqualsIgnoreCase("dll"))
			{
				executablePath = codeBaseFolder.ToFolder() as Url;
			}
			else
			{
				executablePath = codeBaseFolder;
			}

			// Every application path, including the user data and documents paths, points at the
			// executable folder; temporary files go to its Temp subfolder.
			Url.ExecutablePath = executablePath;
			Url.StartupPath = executablePath;
			Url.CommonApplicationDataPath = executablePath;
			Url.ApplicationTempPath = executablePath.AddFolder("Temp");
			Url.UserApplicationDataPath = executablePath;
			Url.UserDocumentsPath = executablePath;

			try
			{
				// A read-only registry is rooted at the current user's software key for the
				// product, ending in RegistryRoot. If that fails, the exception is swallowed and
				// the shared registry keeps its previous value.
				var propPath = new PropertyPath();
				propPath.Add("CurrentUser");
				propPath.Add("Software");
				propPath.Add("TorbeTra Software");
				propPath.Add(RegistryRoot);

				Registry.Shared = new ReadOnlyRegistry(propPath);
			}
			catch(Exception) { }
		}

		protected override void InitializeCodeBaseFolder(string baseDirectory)
		{
			// This is the same cloud test that RunCompilerAsync uses, applied earlier while the
			// base folder is being set up.
			if (string.Equals(GetStringArgument("remoteServerType", "local"), "cloud", StringComparison.InvariantCultureIgnoreCase)
				|| HttpContext.Current != null)
			{
				Url.CodeBaseFolder = new Url(Assembly.GetExecutingAssembly().Location, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute).ToFolder();
			}
			else
			{
				Url.CodeBaseFolder = new Url(baseDirectory, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			}
		}

		/// <summary>
		/// This method is called by the utility and gives this application a chance to react if the user decides to cancel an asynchronous task (for example the floating license ping or capacity check).
		/// This application then typically calls ShutdownLicenseController to stop any running license activity so the licensing session and acquired token can be returned gracefully.
		/// </summary>
		protected override void CancelButtonPressed()
		{
			// Held plugin license sessions are released before the license controller itself is
			// shut down.
			PluginLicenseController.ReleaseHeldSessions();
			ShutdownLicenseController();
		}

		/// <summary>
		/// Overrides the base class's show help display method so that this application's help text is displayed instead
		/// of the default generic help that the base class produces.
		/// </summary>
		protected override void ShowHelp()
		{
			// Every usage, option and example line is indented by four spaces.
			void WriteLineIndented(string value)
			{
				Console.WriteLine("    " + value);
			}

			var projectFileName = S.Get(230, "project file");
			var targetName = S.Get(231, "target name");
			var credentialsJsonName = S.Get(235, "credentials JSON");
			var credentialsFilePathName = S.Get(236, "credentials file");
			var exportFileName = S.Get(232, "export project file name");

			Console.WriteLine(S.Get(7, "Usage:"));
			WriteLineIndented($"madbuild -project <{projectFileName}> [ -target <{targetName}> [-credentials <{credentialsJsonName}> | -credentials-file <{credentialsFilePathName}>]]");
			WriteLineIndented($"madbuild -export <{projectFileName}> -settings <{exportFileName}>");

			// @formatter:off
			var exampleArguments = new List<(string name, string description)>
			{
				("-project", S.Get(209, "Compile all or a single target in the specified project.")),
				("-target", S.Get(210, "Name of the target to compile. If not specified, compiles all targets.")),
				("-batch", S.Get(237, "Name of the batch target to compile.")),
				("-export", S.Get(211, "Exports the project using the settings in the specified file.")),
				("-settings", S.Get(227, "Name of the export project file to use when exporting the project.")),
				("-centralUsername", S.Get(238, "User name required for Flare Online login.")),
				("-centralPassword", S.Get(239, "Password required for Flare Online login.")),
				("-centralInstance", S.Get(254, "API URL required for Flare Online login.")),
				("-credentials", S.Get(240, "JSON formatted credentials.")),
				("-credentials-file", S.Get(241, "Path to a file containing JSON formatted credentials."))
			};
            // @formatter:on

            var maxArgNameLength = exampleArguments.Max(x => x.name.Length) + 4;

			Console.WriteLine();
			Console.WriteLine(S.Get(208, "Options:"));

			foreach (var argument in exampleArguments)
			{
				WriteLineIndented(argument.name.PadRight(maxArgNameLength) + argument.description);
			}

			Console.WriteLine();
			Console.WriteLine(S.Get(242, "Examples:"));
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget");
			WriteLineIndented($"madbuild -project MyProject.flprj -batch MyBatchTarget");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -credentials \"{{\\\"https://madcapflare.com/\\\":{{\\\"username\\\":\\\"email@company.com\\\", \\\"password\\\":\\\"Y0urP@ssword\\\", \\\"host\\\":\\\"mycompany.api.madcapflare.com\\\"}}}}\"");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -credentials \"{{\\\"sftp://my.destination.host.com:22/folder/on/server\\\":{{\\\"username\\\":\\\"myusername\\\", \\\"password\\\":\\\"mypassword\\\"}}}}\"");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -credentials \"{{\\\"https://login.salesforce.com/services/oauth2/authorize\\\":{{\\\"client_id\\\":\\\"myclientid\\\", \\\"client_secret\\\":\\\"myclientsecret\\\", \\\"host\\\":\\\"mycompany.my.salesforce.com\\\"}}}}\"");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -credentials \"{{\\\"https://mycompany.zendesk.com/oauth/authorizations/new\\\":{{\\\"client_id\\\":\\\"myclientid\\\", \\\"client_secret\\\":\\\"myclientsecret\\\"}}}}\"");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -credentials \"{{\\\"https://mycompany.service-now.com/oauth_token.do\\\":{{\\\"client_id\\\":\\\"myclientid\\\", \\\"client_secret\\\":\\\"myclientsecret\\\"}}}}\"");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -credentials-file \"c:\\path\\to\\my\\credentials.json\"");
			WriteLineIndented($"madbuild -project MyProject.flprj -target MyTarget -centralUsername email@company.com -centralPassword Y0urP@ssword -centralInstance https://mycompany.api.madcapflare.com/");
			WriteLineIndented($"madbuild -export MyProject.flprj -settings MyExport");
		}

		/// <summary>
		/// Printed line by line by ShowCredentialsFormat as the general shape of the credentials
		/// JSON.
		/// </summary>
		private static readonly string[] CredentialsTemplate = {
			"{",
			"  \"$URI1\": {",
			"    \"username\": \"$username\",",
			"    \"password\": \"$password\"",
			"  },",
			"  \"$URI2\": {",
			"    \"client_id\": \"$client_id\",",
			"    \"client_secret\": \"$client_secret\"",
			"  },",
			"  \"$URI3\": {...}",
			"}"
		};

		/// <summary>
		/// Printed after the field list as a filled-in credentials example.
		/// </summary>
		private static readonly string[] CredentialsExample = {
			"{",
			"  \"https://madcapflare.com/\": {",
			"    \"username\": \"email@company.com\",",
			"    \"password\": \"Y0urP@ssword\",",
			"    \"host\": \"mycompany.api.madcapflare.com\"",
			"  },",
			"  \"sftp://ftpserver:22/directory/on/server\": {",
			"    \"username\": \"myusername\",",
			"    \"password\": \"mypassword\"",
			"  },",
			"  \"https://login.salesforce.com/services/oauth2/authorize\": {",
			"    \"client_id\": \"myclientid\",",
			"    \"client_secret\": \"myclientsecret\",",
			"    \"host\": \"mycompany.my.salesforce.com\"",
			"  },",
			"  \"https://mycompany.zendesk.com/oauth/authorizations/new\": {",
			"    \"client_id\": \"myclientid\",",
			"    \"client_secret\": \"myclientsecret\"",
			"  },",
			"  \"https://mycompany.service-now.com/oauth_token.do\": {",
			"    \"client_id\": \"myclientid\",",
			"    \"client_secret\": \"myclientsecret\"",
			"  }",
			"}"
		};

		private static void ShowCredentialsFormat()
		{
			// Every credentials field that can be used, each with its localized description.
			var properties = new List<(string name, string description)>
			{
				("username", S.Get(245, "The username for basic authentication.")),
                ("password", S.Get(246, "The password for basic authentication.")),
                ("client_id", S.Get(247, "The client ID for OAuth client credentials authentication.")),
                ("client_secret", S.Get(248, "The client secret for OAuth client credentials authentication.")),
                ("host", S.Get(249, "The host to publish to instead of the destination's host.")),
                ("token", S.Get(250, "The token for OAuth authentication."))
			};
            // The whole explanation goes to standard error.
            var error = Console.Error;

            error.WriteLine(S.Get(243, "Invalid credentials format. Credentials should be JSON formatted (new lines and spaces are optional):"));
			error.WriteLine();

			foreach (var line in CredentialsTemplate)
			{
				error.WriteLine(line);
			}

			error.WriteLine();
            error.WriteLine(S.Get(244, "The following are supported credential fields:"));
			error.WriteLine();

			foreach (var item in properties)
			{
				// Names are left-aligned in 14 characters, so "client_secret" (13 characters) gets
				// one trailing space before the dash.
				error.WriteLine($"{item.name,-14} - {item.description}");
			}

			error.WriteLine();
			error.WriteLine(S.Get(251, "Each URI has the form [$Scheme://]$Host[:$Port][/$Directory]. A URI without a port matches the host on any port. For FTP and SFTP, a URI without a directory matches every directory on the host."));
			error.WriteLine();
            error.WriteLine(S.Get(252, "For example:"));
			error.WriteLine();

			foreach (var line in CredentialsExample)
			{
				error.WriteLine(line);
			}

			error.WriteLine();
		}
	}
}
