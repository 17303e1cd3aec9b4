// Stands in for the maker's CatapultProjectKit library: a project (Name.flprj) with Content/, Project/ and Output/ beside it.
using System;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CommonInterfacesKit.SourceControl;
using TELTATRO.CoreKit;
using TELTATRO.Xml;

namespace TELTATRO.CatapultProjectKit
{
	/// <summary>
	/// Targets (*.fltar) and batch targets (*.flbat) live in Project/Targets, destinations (*.fldes)
	/// in Project/Destinations and export files in Project/Exports.
	/// </summary>
	public class CatapultProject : XmlFile, IDisposable, ISourceControlProject
	{
		public const string SourceControlAttribute = "SourceControlProvider";

		public CatapultProject()
			: base("CatapultProject")
		{
		}

		public static string PackageExtension => "flprjzip";

		public int ContentCentralId { get; set; }
		public ExecContext ExecContext { get; set; }
		public IContentAnalyzer ContentAnalyzer { get; set; }
		public string SourceControlProvider => Attribute(SourceControlAttribute);

		#region /// Folders ///

		public IUrl BaseUrl => SourceUrl.ToFolder();
		public IUrl TargetFolder => ProjectFolder("Targets");
		public IUrl DestinationFolder => ProjectFolder("Destinations");
		public IUrl ExportProjectFileFolder => ProjectFolder("Exports");
		public IUrl ReportsFolder => ProjectFolder("Reports");
		public IUrl UsersFolder => ProjectFolder("Users");
		public IUrl CurrentUserUrl => UsersFolder.AddFile(Environment.UserName, "fluser");
		public IUrl OutputFolder => BaseUrl.AddFolder("Output");
		public IUrl TempFolder => BaseUrl.AddFolder("Temp");

		private IUrl ProjectFolder(string name)
		{
			return BaseUrl.AddFolder("Project").AddFolder(name);
		}

		#endregion

		public UrlList CollectCatapultFiles(IUrl folder, params string[] patterns)
		{
			var files = new UrlList();

			foreach (string pattern in patterns)
			{
				files.AddRange(FileSystem.Shared.CollectFiles(folder, pattern, FileTreeOperation.Recursive));
			}

			return files;
		}

		public UrlList CollectTargets(bool isCloudBuild)
		{
			return CollectCatapultFiles(TargetFolder, "*." + CatapultTargetFile.Extension);
		}

		public IUrl GetTargetUrl(string relativeName)
		{
			return TargetFolder.AddFile(relativeName);
		}

		public IUrl GetBatchTargetUrl(string name)
		{
			return TargetFolder.AddFile(name, "flbat");
		}

		public CatapultBatchTargetFile LoadBatchTarget(IUrl url)
		{
			var batch = new CatapultBatchTargetFile();
			batch.Load(url);
			return batch;
		}

		public CatapultTargetFile LoadTarget(IUrl url, bool isCloudBuild)
		{
			var target = new CatapultTargetFile(this);
			target.Load(url);
			return target;
		}

		/// <summary>
		/// The target at a path relative to the targets folder, or null when there is none.
		/// </summary>
		public CatapultTargetFile LoadTarget(string relativeName)
		{
			IUrl url = GetTargetUrl(relativeName);
			return url.DoesFileExist() ? LoadTarget(url, false) : null;
		}

		public UrlList CollectAllDestinations()
		{
			return CollectCatapultFiles(DestinationFolder, "*.fldes");
		}

		public UrlList CollectProjectDestinations()
		{
			return CollectAllDestinations();
		}

		/// <summary>
		/// The destination file, or null when it can't be read.
		/// </summary>
		public CatapultDestinationFile TryLoadDestination(IUrl url)
		{
			try
			{
				var destination = new CatapultDestinationFile(this);
				destination.Load(url);
				return destination;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Save()
		{
			XmlKit.XmlNodeExtensions.Save(Document, SourceUrl);
		}

		public void Dispose()
		{
		}
	}
}
