/*
 * These tests run a single Web target with -publishTarget and check where it publishes and which
 * credentials it uses. The credentials are passed as JSON keyed by URI or read from the registry.
 * Most cases tell a matching credential from a refused one by the error text: with a match, the
 * run reaches a transport that finds no server, and without one, the run stops at the credential
 * lookup.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class PublishTests
	{
		[Fact]
		public void ATargetPublishesToItsFolderDestination()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project, "-target", "Web", "-publishTarget");

				Assert.Equal(0, result.Code);
				Assert.True(File.Exists(sample["Published/Topics/Topic.htm"]));
			}
		}

		[Fact]
		public void CredentialsAreLookedUpByHostPortAndDirectory()
		{
			using (var sample = new Sample())
			{
				int port = Sample.FreePort();
				// The port comes from FreePort, so no server answers and a matching credential can
				// only end in a transport failure.
				sample.Write("Project/Destinations/Ftp.fldes", "<CatapultDestination PublishType=\"ftp\" Host=\"127.0.0.1\" Port=\"" + port + "\" Directory=\"site\" />");
				sample.Write("Project/Targets/Web.fltar", "<CatapultTarget Type=\"HTML5\"><Destination Path=\"Ftp.fldes\" Publish=\"true\" /></CatapultTarget>");

				// A credential that matches lets the transport try the server, which is not there.
				foreach (string uri in new[] { "ftp://127.0.0.1:" + port + "/site", "127.0.0.1/site", "ftp://127.0.0.1" })
				{
					var sent = Publish(sample, "{\"" + uri + "\":{\"username\":\"u\",\"password\":\"p\"}}");
					Assert.Equal(2, sent.Code);
					Assert.Contains("Publish failed: ", sent.Error);
					Assert.DoesNotContain("Unable to load credentials", sent.Error);
				}

				// Each key differs from the destination in one part: the port, the directory, the
				// scheme or the host name.
				foreach (string uri in new[] { "ftp://127.0.0.1:" + (port + 1), "ftp://127.0.0.1/other", "https://127.0.0.1", "ftp://localhost" })
				{
					var refused = Publish(sample, "{\"" + uri + "\":{\"username\":\"u\",\"password\":\"p\"}}");
					Assert.Equal(2, refused.Code);
					Assert.Contains("Unable to load credentials for server: 127.0.0.1", refused.Error);
				}

				// Without command-line credentials, those stored under the destination's registry key are used.
				string storedKey = string.Join(@"\", TELTATRO.CoreKit.Registry.Shared.Path.Skip(1)) + @"\Destinations\Ftp";

				using (var stored = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(storedKey + @"\PasswordSafe\127.0.0.1"))
				{
					stored.SetValue("User", "u");
					stored.SetValue("Password", "p");
				}

				try
				{
					string error = Publish(sample, null).Error;
					Assert.Contains("Publish failed: ", error);
					Assert.DoesNotContain("Unable to load credentials", error);
				}
				finally
				{
					// The whole destination key is removed even when an assertion fails, so the
					// stored credential cannot reach later tests.
					Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(storedKey);
				}

				// An SFTP destination with no port is on port 22. An SFTP publish goes on without
				// credentials, so one that does not match fails in the transport as none would.
				sample.Write("Project/Destinations/Ftp.fldes", "<CatapultDestination PublishType=\"sftp\" Host=\"127.0.0.1\" Directory=\"site\" />");
				string none = Publish(sample, null).Error;
				Assert.Contains("Publish failed: ", none);
				// An explicit port 22 matches the SFTP default and changes the error, while port
				// 21 matches nothing and gives the same error as no credentials.
				Assert.NotEqual(none, Publish(sample, "{\"sftp://127.0.0.1:22/site\":{\"username\":\"u\",\"password\":\"p\"}}").Error);
				Assert.Equal(none, Publish(sample, "{\"sftp://127.0.0.1:21/site\":{\"username\":\"u\",\"password\":\"p\"}}").Error);
			}
		}

		[Fact]
		public void ACentralDestinationNeedsCentralCredentials()
		{
			using (var sample = new Sample())
			{
				string central = Path.Combine(Path.GetTempPath(), "Central", "Web");
				sample.Write("Project/Destinations/Central.fldes", "<CatapultDestination PublishType=\"central\" />");
				sample.Write("Project/Targets/Web.fltar", "<CatapultTarget Type=\"HTML5\"><Destination Path=\"Central.fldes\" Publish=\"true\" /></CatapultTarget>");

				var refused = Publish(sample, null);
				var sent = Publish(sample, "{\"https://localhost\":{\"username\":\"u\",\"password\":\"p\"}}");

				Assert.Equal(2, refused.Code);
				Assert.Contains("Central server refused", refused.Error);
				Assert.Equal(0, sent.Code);
				Assert.True(File.Exists(Path.Combine(central, "Topics", "Topic.htm")));
				// The central folder is under the temp path and outside the sample, so Dispose
				// would not remove it.
				Directory.Delete(central, true);
			}
		}

		[Fact]
		public void BadCredentialArgumentsShowTheFormatAndEndTheRun()
		{
			using (var sample = new Sample())
			{
				var invalid = Publish(sample, "{oops");
				var unknownField = Publish(sample, "{\"ftp://h\":{\"user\":\"u\"}}");
				var missingFile = sample.Run("-project", sample.Project, "-credentials-file", sample["none.json"]);

				// Malformed credentials end the run with 0 after the format message, before any
				// output folder is built.
				Assert.Equal(0, invalid.Code);
				Assert.Contains("Invalid credentials format", invalid.Error);
				Assert.Contains("Invalid credentials format", unknownField.Error);
				Assert.Equal(0, missingFile.Code);
				Assert.Contains("File not found", missingFile.Error);
				Assert.False(Directory.Exists(sample["Output"]));
			}
		}

		private static RunResult Publish(Sample sample, string credentials)
		{
			string[] args = { "-project", sample.Project, "-target", "Web", "-publishTarget", "-credentials", credentials };
			// Without credentials, only the first five arguments are passed: the project, the Web
			// target and -publishTarget, leaving out both "-credentials" and the null.
			return sample.Run(credentials == null ? args.Take(5).ToArray() : args);
		}
	}
}
