/*
 * Groups the options for building one target: the target file, switches for recompiling mimic
 * movies, viewing after the build and skipping synchronisation, and the cloud credentials,
 * instance, branches string and git keys that sit beside the IsCloudBuild flag. It holds no logic,
 * and any string left unset stays null.
 */
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.Xml;

namespace TELTATRO.ConsoleCatapultCompilerKit.Application
{
    public class BuildTargetSettings
    {
        public CatapultTargetFile Target { get; set; }

        public bool RecompileMimicMovies { get; set; }

        public bool ViewAfterBuild { get; set; }

        public bool SkipSourceControlSync { get; set; }

        public bool SkipAutoSync { get; set; }

        public bool IsCloudBuild { get; set; }

        public string CloudBearerToken { get; set; }

        public string CloudUsername { get; set; }

        public string CloudPassword { get; set; }

        public string CloudInstance { get; set; }

        public string CloudGitUser { get; set; }

        public string CloudGitPassword { get; set; }

        public string CloudBuildLanguageBranchesString { get; set; }

        public IUrl CloudGitPrivateKey { get; set; }

        public IUrl CloudGitPublicKey { get; set; }
    }
}
