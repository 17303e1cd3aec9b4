/*
 * Carries one build's settable identity: an integer id, a Guid, a process id, a target and its
 * parent target.
 */
using System;

namespace TELTATRO.ConsoleCatapultCompilerKit
{
    public class BuildInfo : CommonInterfacesKit.IBuildInfo
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int ProcessId { get; set; }
        public string Target { get; set; }
        public string ParentTarget { get; set; }

        public BuildInfo()
        {

        }


    }
}
