/*
 * The test checks that GetErrorCode applies its rules in a fixed order and returns the first one
 * that fails. It sets up a build with several failures at once, then removes them one at a time so
 * that each next rule in turn gives the code.
 */
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class ProjectBuildStatusTests
	{
		[Fact]
		public void TheFirstFailingRuleGivesTheExitCode()
		{
			var build = new BuildStatusValues { Warnings = 1, Exceptions = 1 };
			build.ErrorCount[10000] = 1;
			var status = new ProjectBuildStatus(1) { BuildCount = 1, PublishAttempts = 1, PublishCount = 1 };
			status.Add(build);

			Assert.Equal(CatapultCompilerConsoleReturnCodes.CompilerReportedErrors, status.GetErrorCode());
			build.Exceptions = 0;
			// Once the exceptions are cleared, the counted error gives FailedFileLoad.
			Assert.Equal(CatapultCompilerConsoleReturnCodes.FailedFileLoad, status.GetErrorCode());
			build.ErrorCount[10089] = 1;
			// Error 10089 outranks the error already counted, since adding it changes the code.
			Assert.Equal(CatapultCompilerConsoleReturnCodes.FailedImportFiles, status.GetErrorCode());
			build.ErrorCount.Clear();
			Assert.Equal(CatapultCompilerConsoleReturnCodes.CompletedWithWarnings, status.GetErrorCode());
			status.PublishCount = 0;
			// With no warnings or errors left, publishing nothing out of one attempt gives the
			// publish failure.
			Assert.Equal(CatapultCompilerConsoleReturnCodes.PublishTargetFailed, status.GetErrorCode());
			status.BuildCount = 0;
			Assert.Equal(CatapultCompilerConsoleReturnCodes.BuildTargetFailed, status.GetErrorCode());
		}
	}
}
