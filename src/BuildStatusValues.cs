/*
 * Mutable tally of a build's outcome, with a built flag, three plain counters and a concurrent
 * integer-to-integer error count map.
 */
using System.Collections.Concurrent;

namespace TELTATRO.ConsoleCatapultCompilerKit
{
    public class BuildStatusValues
    {
        public bool WasBuilt;
        public int Warnings;
        public int Exceptions;
        public int IgnoredWarnings;
        public ConcurrentDictionary<int, int> ErrorCount = new ConcurrentDictionary<int, int>();
    }

}
