/*
 * Tallies the outcome of building and publishing a project's targets and turns it into one process
 * exit code. Callers change the public counters directly and Add one BuildStatusValues per build.
 * Warnings, Exceptions and GetErrorCount sum over that list on every read, and GetErrorCode checks
 * the results in a fixed priority order.
 */
using System.Collections.Generic;

namespace TELTATRO.ConsoleCatapultCompilerKit {

    public class ProjectBuildStatus {

        public int BuildCount;
        public int FailedBuildCount;
        public int TargetsCount;
        public int PublishAttempts;
        public int PublishCount;

        /// <summary>
        /// Grows only through Add; nothing removes entries, and an entry added twice is counted
        /// twice.
        /// </summary>
        private List<BuildStatusValues> mBuilds = new List<BuildStatusValues>();

        public ProjectBuildStatus(int targetCount) {
            TargetsCount = targetCount;
        }

        public void Add(BuildStatusValues other) {
            mBuilds.Add(other);
        }

        public int Warnings {
            get {
                int w = 0;

                foreach (BuildStatusValues build in mBuilds)
                    w += build.Warnings;

                return w;
            }
        }

        public int Exceptions {
            get {
                int e = 0;

                foreach (BuildStatusValues build in mBuilds)
                    e += build.Exceptions;

                return e;
            }
        }

        /// <summary>
        /// Returns the first code that matches: a count mismatch beats exceptions, which beat the
        /// specific error IDs, which beat warnings. For example, 3 targets with 2 builds gives
        /// BuildTargetFailed even if warnings exist; equal counts with 1 warning give
        /// CompletedWithWarnings; with nothing wrong it returns 0.
        /// </summary>
        public int GetErrorCode() {
            if (BuildCount != TargetsCount)
                return CatapultCompilerConsoleReturnCodes.BuildTargetFailed;

            if (PublishAttempts != PublishCount)
                return CatapultCompilerConsoleReturnCodes.PublishTargetFailed;

            if (Exceptions > 0)
                return CatapultCompilerConsoleReturnCodes.CompilerReportedErrors;

            if (GetErrorCount(10002) > 0 ||
                GetErrorCount(10087) > 0 ||
                GetErrorCount(10088) > 0 ||
                GetErrorCount(10089) > 0 ||
                GetErrorCount(10090) > 0)
                return CatapultCompilerConsoleReturnCodes.FailedImportFiles;

            if (GetErrorCount(10000) > 0)
                return CatapultCompilerConsoleReturnCodes.FailedFileLoad;

            if (GetErrorCount(10001) > 0)
                return CatapultCompilerConsoleReturnCodes.MissingLinkedFile;

            if (Warnings > 0)
                return CatapultCompilerConsoleReturnCodes.CompletedWithWarnings;

            return 0;
        }

        public int GetErrorCount(int errorID) {
            int count = 0;
            foreach (BuildStatusValues build in mBuilds) {
                int c = 0;

                // A build whose ErrorCount has no entry for this ID adds nothing.
                if (build.ErrorCount.TryGetValue(errorID, out c))
                    count += c;
            }

            return count;
        }
    }
}
