/*
 * Supplies fixed compiler settings for cloud builds: no Eclipse paths, an empty AIR wrapper
 * password for any registry path, Word disabled, and port 5000.
 */
using TELTATRO;
using TELTATRO.CoreKit;
using TELTATRO.CatapultCompilerKit;

namespace TELTATRO.ConsoleCatapultCompilerKit
{
	public class CloudTargetCompilerSettings : ITargetCompilerSettings
	{
		public string EclipseVendorPath { get { return string.Empty; }}
		public Url EclipsePath { get { return null; } }

		public string AirWrapperPassword(string regPath)
		{
			return string.Empty;
		}

		public bool DontUseWord { get { return true; } }

		public int WebAppServerPort { get { return 5000; } }

		public CloudTargetCompilerSettings()
		{
		}
	}
}
