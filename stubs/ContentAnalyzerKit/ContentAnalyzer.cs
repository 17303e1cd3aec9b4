// Stands in for the maker's content analyzer plug-in, an indexer of a project's content that is not rebuilt.
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.ContentAnalyzerKit
{
	public class ContentAnalyzer : IContentAnalyzer
	{
		private CatapultProject mProject;

		public ExecContext ExecContext { get; set; }

		public void AttachProject(CatapultProject project)
		{
			mProject = project;
		}

		public void Connect()
		{
			ExecContext?.LogLine("Export", "Content analyzer attached to " + mProject.SourceUrl.ToFileSystemPath());
		}
	}
}
