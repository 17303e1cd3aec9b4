/*
 * The tests check -resolveVariableText, which prints the text with the chosen target's variables
 * filled in instead of building. The run needs a target: without one it is a missing argument, and
 * a target name that does not exist gives its own exit code.
 */
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class VariableTextTests
	{
		[Fact]
		public void TheTargetsVariablesAreResolvedAlone()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project, "-target", "Web", "-resolveVariableText", "© [%=General.Company%] [%=General.Product%] [%=General.Nope%]");

				Assert.Equal(0, result.Code);
				// An unknown variable is left as written, and the resolved line is the only
				// output.
				Assert.Equal("© Acme Widget [%=General.Nope%]" + System.Environment.NewLine, result.Out);
			}
		}

		[Fact]
		public void ATargetIsNeededAndMustExist()
		{
			using (var sample = new Sample())
			{
				var noTarget = sample.Run("-project", sample.Project, "-resolveVariableText", "[%=General.Company%]");
				var unknown = sample.Run("-project", sample.Project, "-target", "Nope", "-resolveVariableText", "[%=General.Company%]");

				Assert.Equal(1, noTarget.Code);
				Assert.Contains("Missing console argument", noTarget.Error);
				// An unknown target name gives exit code 2010, unlike the missing-argument code 1.
				Assert.Equal(2010, unknown.Code);
			}
		}
	}
}
