/*
 * The tests check how the program starts before any build. The base application has no licence
 * override: with no arguments it shows the usage, but a build or activation is refused by the
 * licence server. With the licence check passing, a run that has a target but no project is a
 * missing argument.
 */
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class StartTests
	{
		[Fact]
		public void ZeroArgumentsShowsTheUsage()
		{
			var result = Sample.Start(new CatapultCompilerConsoleApplication());

			Assert.Equal(0, result.Code);
			Assert.Contains("Usage:", result.Out);
		}

		[Fact]
		public void TheLicenceServerRefusesBuildsAndActivation()
		{
			using (var sample = new Sample())
			{
				var build = Sample.Start(new CatapultCompilerConsoleApplication(), "-project", sample.Project);
				var activate = Sample.Start(new CatapultCompilerConsoleApplication(), "--activate");

				Assert.NotEqual(0, build.Code);
				Assert.Contains("licence server refused", build.Error);
				// No Output folder shows that the refusal comes before any build starts.
				Assert.False(System.IO.Directory.Exists(sample["Output"]));
				Assert.NotEqual(0, activate.Code);
				Assert.Contains("licence server refused", activate.Error);
			}
		}

		[Fact]
		public void ARunWithNeitherProjectNorExportIsAMissingArgument()
		{
			var result = Sample.Start(new LicensedApplication(), "-target", "Web");

			Assert.Equal(1, result.Code);
			Assert.Contains("Missing console argument", result.Error);
		}
	}
}
