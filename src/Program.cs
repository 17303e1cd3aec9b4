/*
 * Runs the console compiler application on the arguments and returns its exit code.
 */
namespace TELTATRO.ConsoleCatapultCompilerKit
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			return new CatapultCompilerConsoleApplication().Run(args);
		}
	}
}
