// Stands in for the maker's CatapultProjectExporterKit library: export files and the project exporter.
using System;
using System.Linq;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.Xml;

namespace TELTATRO.CatapultProjectExporterKit
{
	public enum ExportOutputType
	{
		Folder,
		SinglePackageZip,
		SingleTemplate
	}

	public enum ExportProjectType
	{
		EntireProject,
		SelectedFiles,
		SingleProjectFile,
		SingleContentFiles,
		MultipleContentFiles
	}

	public delegate void InitializePackageController(CatapultProject project, IFilePackageCreator creator);

	public class ExportProjectOptions
	{
		public ExportOutputType ExportType { get; set; }
		public ExportProjectType DestinationType { get; set; }
		public string DestinationName { get; set; }
		public string DestinationPath { get; set; }
		public string TemplateName { get; set; }
		public IUrl TemplateFolder { get; set; }
		public IUrl TargetPath { get; set; }
		public string ConditionTagExpression { get; set; }
		public string FileTagExpression { get; set; }
		public UrlList SelectedContentFiles { get; set; }
		public UrlList SelectedProjectFiles { get; set; }
	}

	/// <summary>
	/// An export file: <c>&lt;CatapultExportProject ExportType="…" DestinationType="…"
	/// DestinationName="…" DestinationPath="…" …&gt;</c> with <c>&lt;ContentFile Path="…"/&gt;</c>
	/// and <c>&lt;ProjectFile Path="…"/&gt;</c> elements. Paths are relative to the export file's
	/// folder.
	/// </summary>
	public class CatapultExportProjectFile : XmlFile
	{
		public static readonly string[] FilePatterns = { "*.flexp" };

		public CatapultExportProjectFile(CatapultProject project)
			: base("CatapultExportProject")
		{
			Project = project;
		}

		public CatapultProject Project { get; }

		/// <summary>
		/// The file is read by <see cref="CreateOptions"/>, which throws on one it can't parse.
		/// </summary>
		public override void Load(IUrl url)
		{
			SourceUrl = url;
		}

		public ExportProjectOptions CreateOptions()
		{
			base.Load(SourceUrl);

			return new ExportProjectOptions
			{
				ExportType = (ExportOutputType)Enum.Parse(typeof(ExportOutputType), Attribute("ExportType") ?? "Folder"),
				DestinationType = (ExportProjectType)Enum.Parse(typeof(ExportProjectType), Attribute("DestinationType") ?? "EntireProject"),
				DestinationName = Attribute("DestinationName"),
				DestinationPath = Resolve(Attribute("DestinationPath")).ToFileSystemPath(),
				TemplateName = Attribute("TemplateName"),
				TemplateFolder = Resolve(Attribute("TemplateFolder")),
				TargetPath = Resolve(Attribute("TargetPath")),
				ConditionTagExpression = Attribute("ConditionTagExpression"),
				FileTagExpression = Attribute("FileTagExpression"),
				SelectedContentFiles = Collect("ContentFile"),
				SelectedProjectFiles = Collect("ProjectFile")
			};
		}

		private IUrl Resolve(string path)
		{
			return new Url(path, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute).ToAbsolute(SourceUrl.ToFolder());
		}

		private UrlList Collect(string name)
		{
			var files = new UrlList();
			files.AddRange(Elements(name).Select(e => Resolve(e.GetAttribute("Path"))));
			return files;
		}
	}

	public static class ExportProjectController
	{
		/// <summary>
		/// Copies the project to DestinationPath/DestinationName (a template to
		/// TemplateFolder/TemplateName): the whole project, only the selected files, or the project
		/// with its one target. With a package creator, the creator writes the package instead.
		/// </summary>
		public static bool ProcessExportProjectOptions(ExportProjectOptions options, CatapultProject project, object owner, IFilePackageCreator packageCreator, InitializePackageController initializePackage, ExecContext context)
		{
			IUrl destination = options.ExportType == ExportOutputType.SingleTemplate
				? options.TemplateFolder.AddFolder(options.TemplateName)
				: new Url(options.DestinationPath, UrlParseOptions.UseFileSystem, UriKind.Absolute).AddFolder(options.DestinationName);
			IUrl source = project.BaseUrl;

			if (packageCreator != null)
			{
				initializePackage(project, packageCreator);
				IUrl package = destination.ToPopRight().AddFile(options.DestinationName, packageCreator.PackageExtension);
				context.LogLine("Export", "Writing package " + package.ToFileSystemPath());
				packageCreator.CreatePackage(package);
				return true;
			}

			context.LogLine("Export", "Exporting project to " + destination.ToFileSystemPath());
			var files = new UrlList { project.SourceUrl };

			if (options.DestinationType == ExportProjectType.SelectedFiles)
			{
				files.AddRange(options.SelectedContentFiles);
				files.AddRange(options.SelectedProjectFiles);
			}
			else
			{
				files.AddRange(project.CollectCatapultFiles(source.AddFolder("Content"), "*"));
				files.AddRange(project.CollectCatapultFiles(source.AddFolder("Project"), "*").Where(f =>
					options.DestinationType != ExportProjectType.SingleProjectFile || !f.HasExtensionIn(CatapultTargetFile.Extension) || f.Equals(options.TargetPath)));
			}

			foreach (IUrl file in files)
			{
				IUrl copy = destination.AddFile(file.ToRelative(source).ToString());
				FileSystem.Shared.CreateDirectory(copy.ToFolder());
				System.IO.File.Copy(file.ToFileSystemPath(), copy.ToFileSystemPath(), true);
			}

			context.LogLine("Export", string.Format("Exported {0} files.", files.Count));
			return true;
		}
	}
}
