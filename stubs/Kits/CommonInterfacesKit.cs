// Stands in for the maker's CommonInterfacesKit and SourceSafeKit libraries: the interfaces the program and its plug-ins share.
using System;
using System.Collections.Generic;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CommonInterfacesKit
{
	public interface IBuildInfo
	{
		int Id { get; set; }
		Guid Guid { get; set; }
		int ProcessId { get; set; }
		string Target { get; set; }
		string ParentTarget { get; set; }
	}

	public interface IControlProvider
	{
	}

	/// <summary>
	/// Writes a package of the root folders under SourceUrl's folder, without the files that match
	/// ExcludeFilesPattern, and with each of CopyFiles (relative source → relative package path).
	/// </summary>
	public interface IFilePackageCreator
	{
		IUrl SourceUrl { get; set; }
		IUrl OriginalUrl { get; set; }
		string PackageFileType { get; set; }
		string PackageExtension { get; set; }
		List<string> RootFolders { get; }
		string ExcludeFilesPattern { get; set; }
		Dictionary<IUrl, IUrl> CopyFiles { get; }
		void CreatePackage(IUrl packageFile);
	}

	public interface IContentAnalyzer
	{
		ExecContext ExecContext { get; set; }
		void AttachProject(CatapultProject project);
		void Connect();
	}
}

namespace TELTATRO.CommonInterfacesKit.SourceControl
{
	public interface ISourceControlProject
	{
		string SourceControlProvider { get; }
	}
}

namespace TELTATRO.SourceSafeKit.Extensions
{
	/// <summary>
	/// A project is bound to source control when its file names a SourceControlProvider.
	/// </summary>
	public static class SourceControlExtensions
	{
		public static bool HasSourceControl(this CatapultProject project)
		{
			return project.SourceControlProvider != null;
		}

		public static void RemoveSourceControl(this CatapultProject project, bool removeBindings)
		{
			project.Document.DocumentElement.RemoveAttribute(CatapultProject.SourceControlAttribute);
		}
	}
}
