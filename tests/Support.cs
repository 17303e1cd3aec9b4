using System;
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.ConsoleLicensingKit;
using TELTATRO.CoreKit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	/// <summary>
	/// Test-only: the program behind the licence, through a wrapper whose check passes.
	/// </summary>
	public class LicensedApplication : CatapultCompilerConsoleApplication
	{
		protected override ConsoleLicensingWrapper CreateLicensingWrapper(ExecContext logContext, Brand productBrand, string regRoot, string product, string company,
			string productTitle, DateTime applicationReleaseDate, string keyVersion, int trialVersion, int trialLength, EventHandler sessionTimeoutHandler,
			RaiseCodedExceptionHandler handler, Url publicKey = null, Url dataFilePath = null)
		{
			return new PassingWrapper(logContext, productBrand, regRoot, product, company, productTitle, applicationReleaseDate, keyVersion, trialVersion, trialLength, sessionTimeoutHandler, handler);
		}

		private class PassingWrapper : ConsoleLicensingWrapper
		{
			public PassingWrapper(ExecContext logContext, Brand productBrand, string regRoot, string product, string company, string productTitle,
				DateTime applicationReleaseDate, string keyVersion, int trialVersion, int trialLength, EventHandler sessionTimeoutHandler, RaiseCodedExceptionHandler handler)
				: base(logContext, productBrand, regRoot, product, company, productTitle, applicationReleaseDate, keyVersion, trialVersion, trialLength, sessionTimeoutHandler, handler)
			{
			}

			public override void CheckLicense()
			{
			}
		}
	}

	public class RunResult
	{
		public int Code;
		public string Out;
		public string Error;
	}

	/// <summary>
	/// A copy of data/Sample in a temporary folder, run through the licensed program.
	/// </summary>
	public class Sample : IDisposable
	{
		public Sample()
		{
			Folder = Path.Combine(Path.GetTempPath(), "Sample-" + Guid.NewGuid());
			string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Sample");

			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(Folder, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
		}

		public string Folder { get; }
		public string Project => Path.Combine(Folder, "Sample.flprj");

		public string this[string relativePath] => Path.Combine(Folder, relativePath);

		public void Write(string relativePath, string text)
		{
			File.WriteAllText(this[relativePath], text);
		}

		public RunResult Run(params string[] args)
		{
			return Start(new LicensedApplication(), args);
		}

		public static RunResult Start(CatapultCompilerConsoleApplication application, params string[] args)
		{
			TextWriter output = Console.Out, error = Console.Error;
			var result = new RunResult();
			var outWriter = new StringWriter();
			var errorWriter = new StringWriter();
			Console.SetOut(outWriter);
			Console.SetError(errorWriter);

			try
			{
				result.Code = application.Run(args);
			}
			finally
			{
				Console.SetOut(output);
				Console.SetError(error);
			}

			result.Out = outWriter.ToString();
			result.Error = errorWriter.ToString();
			return result;
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}
