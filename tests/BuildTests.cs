/*
 * Builds a sample project through the console application's command line, then checks exit codes
 * and the files each run leaves behind. Every test makes its own Sample, disposes it at the end,
 * and calls Run with the arguments a user would type. The sample's indexer turns a path relative
 * to the sample into one that File and Directory can check. Targets and batches are chosen by the
 * names of their files in the project, so writing Plain.fltar makes "-target Plain" valid.
 */
using System.IO;
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class BuildTests
	{
		[Fact]
		public void OneTargetBuildsItsOutputFromContent()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project, "-target", "Web");

				Assert.Equal(0, result.Code);
				Assert.True(File.Exists(sample["Output/Web/Topics/Topic.htm"]));
				// Only the named target builds, so the other target's output folder must not
				// appear at all.
				Assert.False(Directory.Exists(sample["Output/Print"]));
			}
		}

		[Fact]
		public void WithoutATargetEveryTargetBuilds()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project);

				Assert.Equal(0, result.Code);
				// With neither -target nor -batch, each target writes its own folder under Output.
				Assert.True(File.Exists(sample["Output/Web/Default.htm"]));
				Assert.True(File.Exists(sample["Output/Print/Default.htm"]));
			}
		}

		[Fact]
		public void ABatchBuildsAndPublishesItsEntries()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project, "-batch", "All");

				Assert.Equal(0, result.Code);
				Assert.True(File.Exists(sample["Output/Print/Default.htm"]));
				// The batch publishes as well as builds, and the published Default.htm sits at the
				// destination's root, not under a Print folder.
				Assert.True(File.Exists(sample["Published/Default.htm"]));
				Assert.False(File.Exists(sample["Published/Print/Default.htm"]));
			}
		}

		[Fact]
		public void TheLogHoldsTheRunsMessagesAndErrors()
		{
			using (var sample = new Sample())
			{
				// Print selects no destination: its publish is skipped with an error, and the run still succeeds.
				var result = sample.Run("-project", sample.Project, "-target", "Print", "-publishTarget", "-log");
				// The log takes the target file's name with the log extension appended and lies in
				// the project's Reports folder.
				string log = File.ReadAllText(sample["Project/Reports/Print.fltar.mclog"]);

				Assert.Equal(0, result.Code);
				Assert.Contains("Compiling target Print...", log);
				Assert.Contains("Generated " + sample["Output/Print/Default.htm"], log);
				// The skipped publish is recorded as an error entry that carries this ID.
				Assert.Contains("ErrorID=\"140001\"", log);
				// Even a run that logs an error leaves nothing in the sample's Temp folder.
				Assert.Empty(Directory.GetFiles(sample["Temp"]));
			}
		}

		[Fact]
		public void FailuresEndWithTheirCodes()
		{
			using (var sample = new Sample())
			{
				// An empty target, for which the run finds no compiler.
				sample.Write("Project/Targets/Plain.fltar", "<CatapultTarget />");

				var noCompiler = sample.Run("-project", sample.Project, "-target", "Plain");
				// A failure without a code of its own ends with 1 and puts its message in the
				// error output.
				Assert.Equal(1, noCompiler.Code);
				Assert.Contains("No compiler available for target Plain", noCompiler.Error);

				// Each lookup failure has its own code: 2010 for an unknown target, 2006 for a
				// missing project file and 2007 for an unknown batch.
				Assert.Equal(2010, sample.Run("-project", sample.Project, "-target", "Nope").Code);
				Assert.Equal(2006, sample.Run("-project", sample["Nope.flprj"]).Code);
				Assert.Equal(2007, sample.Run("-project", sample.Project, "-batch", "Nope").Code);
			}
		}
	}
}
