// Stands in for the maker's CatapultCompilerKit library. The target compiler is a renderer that is
// not rebuilt: it copies the project's Content/ into the target's output folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultCompilerKit
{
	public enum LogDestination
	{
		Reports,
		Target,
		Custom
	}

	public interface ITargetCompilerSettings
	{
		string EclipseVendorPath { get; }
		Url EclipsePath { get; }
		string AirWrapperPassword(string regPath);
		bool DontUseWord { get; }
		int WebAppServerPort { get; }
	}

	public interface ITargetCompiler : IDisposable
	{
		Rectangle CurrentScreenBounds { get; set; }
		bool RecompileMimicMovies { get; set; }
		ExecContext ExecContext { get; set; }
		object LogOptions { get; }
		bool SkipSourceControlSync { get; set; }
		bool SkipAutoSync { get; set; }
		bool IsCloudBuild { get; set; }
		bool ScrambleOutput { get; set; }
		string CloudBearerToken { get; set; }
		string CloudUsername { get; set; }
		string CloudPassword { get; set; }
		string CloudInstance { get; set; }
		string CloudGitUser { get; set; }
		string CloudGitPassword { get; set; }
		string CloudBuildLanguageBranchModelsString { get; set; }
		IUrl CloudGitPrivateCertificate { get; set; }
		IUrl CloudGitPublicCertificate { get; set; }
		int WarningCount { get; }
		int ExceptionCount { get; }
		int IgnoredWarningsCount { get; }
		Task CompileAsync();
		Task ViewFinalTargetAsync(IUrl generatedTarget);
	}

	public static class TargetCompilerLoaderClient
	{
		/// <summary>
		/// A compiler for a target that names an output type, null for one that names none.
		/// </summary>
		public static ITargetCompiler CreateCompiler(CatapultTargetFile target)
		{
			return target.OutputType == null ? null : new TargetCompiler(target);
		}

		/// <summary>
		/// One compiler per output: the plain target format has one output a target.
		/// </summary>
		public static void CreateCompilers(CatapultTargetFile target, List<ITargetCompiler> compilers)
		{
			ITargetCompiler compiler = CreateCompiler(target);

			if (compiler != null)
			{
				compilers.Add(compiler);
			}
		}
	}

	public class TargetCompiler : ITargetCompiler
	{
		private readonly CatapultTargetFile mTarget;

		public TargetCompiler(CatapultTargetFile target)
		{
			mTarget = target;
		}

		public static ITargetCompilerSettings LocalSettings { get; set; }

		public Rectangle CurrentScreenBounds { get; set; }
		public bool RecompileMimicMovies { get; set; }
		public ExecContext ExecContext { get; set; }
		public object LogOptions => null;
		public bool SkipSourceControlSync { get; set; }
		public bool SkipAutoSync { get; set; }
		public bool IsCloudBuild { get; set; }
		public bool ScrambleOutput { get; set; }
		public string CloudBearerToken { get; set; }
		public string CloudUsername { get; set; }
		public string CloudPassword { get; set; }
		public string CloudInstance { get; set; }
		public string CloudGitUser { get; set; }
		public string CloudGitPassword { get; set; }
		public string CloudBuildLanguageBranchModelsString { get; set; }
		public IUrl CloudGitPrivateCertificate { get; set; }
		public IUrl CloudGitPublicCertificate { get; set; }
		public int WarningCount { get; private set; }
		public int ExceptionCount { get; private set; }
		public int IgnoredWarningsCount => 0;

		/// <summary>
		/// Copies Content/ into the output folder, reporting progress and honouring cancellation,
		/// and records the first file copied as the generated target.
		/// </summary>
		public Task CompileAsync()
		{
			return Task.Run(() =>
			{
				IUrl baseUrl = mTarget.Project.BaseUrl;
				IUrl content = baseUrl.AddFolder("Content");
				UrlList files = FileSystem.Shared.CollectFiles(content, "*", FileTreeOperation.Recursive);
				var output = new CatapultTargetOutputFile();

				ExecContext.LogLine("Build", "Output folder: " + CompilerLogPaths.Format(mTarget.OutputFolder, baseUrl, IsCloudBuild));
				ExecContext.SetProgress(0, files.Count);

				foreach (IUrl file in files)
				{
					ExecContext.CancellationToken.ThrowIfCancellationRequested();
					IUrl copy = mTarget.OutputFolder.AddFile(file.ToRelative(content).ToString());
					FileSystem.Shared.CreateDirectory(copy.ToFolder());
					File.Copy(file.ToFileSystemPath(), copy.ToFileSystemPath(), true);
					output.GeneratedTarget = output.GeneratedTarget ?? copy;
					ExecContext.LogLine("Build", "Generated " + CompilerLogPaths.Format(copy, baseUrl, IsCloudBuild));
					ExecContext.IncProgress(1);
				}

				if (files.Count == 0)
				{
					WarningCount++;
					ExecContext.LogWarning(new LogEntry { ErrorID = -1, Target = mTarget.Name, Message = "Warning: no content to compile in " + CompilerLogPaths.Format(content, baseUrl, IsCloudBuild) });
				}

				output.Document.Save(mTarget.OutputRecordUrl);
			}, ExecContext.CancellationToken);
		}

		/// <summary>
		/// A viewer is a desktop host: the file it would show is only logged.
		/// </summary>
		public Task ViewFinalTargetAsync(IUrl generatedTarget)
		{
			ExecContext.LogLine("Build", "View " + generatedTarget?.ToFileSystemPath());
			return Task.CompletedTask;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Compiler settings from <see cref="Registry.Shared"/>: no log, no timestamps and the reports
	/// folder when a value is absent.
	/// </summary>
	public class CompilerSettings
	{
		public static CompilerSettings Shared { get; } = new CompilerSettings();

		public bool SaveLogOnBuild => GetBool("SaveLogOnBuild");
		public bool UseLogTimestamps => GetBool("UseLogTimestamps");
		public string CustomLogDestinationPath => Registry.Shared?.GetValue("CustomLogDestinationPath") as string;
		public LogDestination LogDestination => Enum.TryParse(Registry.Shared?.GetValue("LogDestination") as string, out LogDestination value) ? value : LogDestination.Reports;

		public static string AddTimeStampToMessage(string message)
		{
			return string.Format("[{0:HH:mm:ss}] {1}", DateTime.Now, message);
		}

		private static bool GetBool(string name)
		{
			return bool.TryParse(Convert.ToString(Registry.Shared?.GetValue(name)), out bool value) && value;
		}
	}

	public static class CompilerLogPaths
	{
		/// <summary>
		/// The file's path for a log: relative to the base for cloud builds, else the full path.
		/// </summary>
		public static string Format(IUrl file, IUrl baseUrl, bool isCloudBuild)
		{
			if (file == null)
			{
				return null;
			}

			return isCloudBuild && baseUrl != null ? file.ToRelative(baseUrl).ToString() : file.ToFileSystemPath();
		}
	}

	public static class SharedStrings
	{
		public const string Compiler = "Compiler";
		public const string Publisher = "Publisher";
	}

	public static class GitInstallationHelper
	{
		public static IUrl ExecutablePath { get; set; }
	}
}
