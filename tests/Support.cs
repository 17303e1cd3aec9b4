/*
 * Test support runs the program in-process against a fresh copy of the sample project.
 * LicensedApplication swaps in a licensing wrapper whose check does nothing. Sample copies the
 * data folder into a unique temp folder, builds paths inside it and deletes it on Dispose. Start
 * captures both the managed console writers and the process's descriptors 1 and 2, which it
 * redirects to temp files through libc and restores in a finally block. FreePort supplies loopback
 * ports with no listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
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
		/// <summary>
		/// Every argument is passed through to the wrapper except publicKey and dataFilePath, which
		/// are dropped.
		/// </summary>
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
				// Cutting the source path and its separator keeps the relative part: a file at
				// source/Project/Targets/Web.fltar is copied to Folder/Project/Targets/Web.fltar.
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

		/// <summary>
		/// Runs the program, capturing its console writers and, since Mono reopens standard output
		/// and error when the output encoding is set, the process's own descriptors 1 and 2 as well.
		/// </summary>
		public static RunResult Start(CatapultCompilerConsoleApplication application, params string[] args)
		{
			TextWriter output = Console.Out, error = Console.Error;
			var writers = new[] { new StringWriter(), new StringWriter() };
			var files = new[] { Path.GetTempFileName(), Path.GetTempFileName() };
			var saved = new int[2];
			var result = new RunResult();
			Console.SetOut(writers[0]);
			Console.SetError(writers[1]);

			for (int fd = 1; fd <= 2; fd++)
			{
				// dup keeps a copy of the original descriptor so it can be restored after the run.
				saved[fd - 1] = dup(fd);

				using (var file = File.OpenWrite(files[fd - 1]))
				{
					// dup2 makes the descriptor refer to the temp file, so it stays writable after
					// the FileStream is disposed.
					dup2(file.SafeFileHandle.DangerousGetHandle().ToInt32(), fd);
				}
			}

			try
			{
				result.Code = application.Run(args);
			}
			finally
			{
				// Flushing before the descriptors are restored makes buffered text reach the
				// capture files rather than the real console.
				Console.Out.Flush();
				Console.Error.Flush();

				for (int fd = 1; fd <= 2; fd++)
				{
					dup2(saved[fd - 1], fd);
					// The saved copy is closed once restored so each run does not leak two
					// descriptors.
					close(saved[fd - 1]);
				}

				Console.SetOut(output);
				Console.SetError(error);
			}

			// The bytes as written: a byte-order mark stays in the text.
			result.Out = writers[0] + Encoding.UTF8.GetString(File.ReadAllBytes(files[0]));
			result.Error = writers[1] + Encoding.UTF8.GetString(File.ReadAllBytes(files[1]));
			return result;
		}

		[DllImport("libc")]
		private static extern int dup(int fd);

		[DllImport("libc")]
		private static extern int dup2(int fd, int target);

		[DllImport("libc")]
		private static extern int close(int fd);

		/// <summary>
		/// A loopback port that nothing listens on.
		/// </summary>
		public static int FreePort()
		{
			// Port 0 lets the system pick an unused port, which is read back and released so that
			// nothing listens on it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}
}
