// Stands in for the maker's CoreKit library: file-system operations on Urls.
using System;
using System.IO;
using System.Linq;

namespace TELTATRO.CoreKit
{
	public enum FileTreeOperation
	{
		TopFolderOnly,
		Recursive
	}

	public enum FileCopy
	{
		SkipExisting,
		Overwrite
	}

	public enum FolderCopy
	{
		FilesOnly,
		IncludeSubfolders
	}

	public class FileSystem
	{
		public static FileSystem Shared { get; set; } = new FileSystem();

		public static string MakeAbsoluteLocalPath(string path)
		{
			return Path.GetFullPath(path);
		}

		public static bool DoesFileExist(IUrl url)
		{
			return url.DoesFileExist();
		}

		public static IUrl FindFirstFile(IUrl folder, string pattern)
		{
			return Shared.CollectFiles(folder, pattern, FileTreeOperation.Recursive).FirstOrDefault();
		}

		public void CreateDirectory(IUrl folder)
		{
			Directory.CreateDirectory(folder.ToFileSystemPath());
		}

		/// <summary>
		/// The files under a folder that match the pattern, in name order; none for a missing folder.
		/// </summary>
		public UrlList CollectFiles(IUrl folder, string pattern, FileTreeOperation operation)
		{
			var result = new UrlList();

			if (folder.DoesDirectoryExist())
			{
				var option = operation == FileTreeOperation.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
				var files = Directory.GetFiles(folder.ToFileSystemPath(), pattern, option).OrderBy(f => f, StringComparer.Ordinal);
				result.AddRange(files.Select(f => new Url(f, UrlParseOptions.UseFileSystem, UriKind.Absolute)));
			}

			return result;
		}

		public void TryCopyContents(FileCopy copy, IUrl source, IUrl destination, string include, string exclude, FileTreeOperation operation, FolderCopy folders)
		{
			foreach (IUrl file in CollectFiles(source, include, operation))
			{
				IUrl target = destination.AddFile(file.ToRelative(source).ToString());

				if (copy == FileCopy.Overwrite || !target.DoesFileExist())
				{
					CreateDirectory(target.ToFolder());
					File.Copy(file.ToFileSystemPath(), target.ToFileSystemPath(), true);
				}
			}
		}

		public string TryReadStringFromDisk(IUrl file)
		{
			return file.DoesFileExist() ? File.ReadAllText(file.ToFileSystemPath()) : null;
		}

		public void TryWriteToDisk(string text, IUrl file)
		{
			CreateDirectory(file.ToFolder());
			File.WriteAllText(file.ToFileSystemPath(), text);
		}

		public void TryDeleteFile(IUrl file)
		{
			if (file != null && file.DoesFileExist())
			{
				File.Delete(file.ToFileSystemPath());
			}
		}
	}

	public static class FileSystemExtensions
	{
		public static bool DoesFileExist(this FileSystem fileSystem, IUrl url)
		{
			return url.DoesFileExist();
		}
	}
}
