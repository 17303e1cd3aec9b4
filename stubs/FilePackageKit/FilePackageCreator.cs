// Stands in for the maker's file package plug-in: writes a project package as a zip.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.FilePackageKit
{
	public class FilePackageCreator : IFilePackageCreator
	{
		public IUrl SourceUrl { get; set; }
		public IUrl OriginalUrl { get; set; }
		public string PackageFileType { get; set; }
		public string PackageExtension { get; set; }
		public List<string> RootFolders { get; } = new List<string>();
		public string ExcludeFilesPattern { get; set; }
		public Dictionary<IUrl, IUrl> CopyFiles { get; } = new Dictionary<IUrl, IUrl>();

		/// <summary>
		/// Zips the project file at SourceUrl into the package's root and the files of the root folders
		/// under the project's folder, skipping those that match ExcludeFilesPattern, then adds each
		/// existing source of CopyFiles under its package path.
		/// </summary>
		public void CreatePackage(IUrl packageFile)
		{
			IUrl folder = SourceUrl.ToFolder();
			var exclude = new Regex("^" + Regex.Escape(ExcludeFilesPattern ?? "").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
			FileSystem.Shared.CreateDirectory(packageFile.ToFolder());
			FileSystem.Shared.TryDeleteFile(packageFile);

			using (ZipArchive zip = ZipFile.Open(packageFile.ToFileSystemPath(), ZipArchiveMode.Create))
			{
				zip.CreateEntryFromFile(SourceUrl.ToFileSystemPath(), SourceUrl.Name);

				var files = RootFolders.SelectMany(root => FileSystem.Shared.CollectFiles(folder.AddFolder(root), "*", FileTreeOperation.Recursive));

				foreach (IUrl file in files.Where(f => !exclude.IsMatch(f.Name)))
				{
					zip.CreateEntryFromFile(file.ToFileSystemPath(), file.ToRelative(folder).ToString());
				}

				foreach (var copy in CopyFiles.Where(c => c.Key.ToAbsolute(folder).DoesFileExist()))
				{
					zip.CreateEntryFromFile(copy.Key.ToAbsolute(folder).ToFileSystemPath(), copy.Value.ToString());
				}
			}
		}
	}
}
