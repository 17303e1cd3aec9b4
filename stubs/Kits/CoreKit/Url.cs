// Stands in for the maker's CoreKit library: Url, IUrl and UrlList over file-system paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TELTATRO.CoreKit
{
	public enum UrlParseOptions
	{
		None,
		UseFileSystem
	}

	public interface IUrl
	{
		bool IsEmpty { get; }
		string Name { get; }
		string NameWithoutExtension { get; }
		string Extension { get; }
		IUrl ToFolder();
		IUrl ToPopRight();
		IUrl AddFolder(string name);
		IUrl AddFile(string name);
		IUrl AddFile(string name, string extension);
		IUrl ToRelative(IUrl baseUrl);
		string ToRelativeFileName(IUrl baseUrl);
		IUrl ToAbsolute(IUrl baseUrl);
		IUrl ToExtension(string extension);
		IUrl ToReplacedPrefix(IUrl oldPrefix, IUrl newPrefix);
		string GetFileName();
		bool HasExtensionIn(params string[] extensions);
		string ToFileSystemPath();
		bool DoesFileExist();
		bool DoesDirectoryExist();
	}

	/// <summary>
	/// A file-system path; a folder ends with '/'. A null or empty string makes an empty Url, and
	/// "app:" resolves against <see cref="CodeBaseFolder"/>.
	/// </summary>
	public class Url : IUrl
	{
		private readonly string mPath;

		public Url(string path, UrlParseOptions options, UriKind kind)
		{
			path = path ?? "";
			mPath = path.StartsWith("app:") ? CodeBaseFolder.AddFile(path.Substring(4)).ToString() : path;
		}

		public Url(IUrl baseUrl, string file)
			: this(baseUrl == null ? file : baseUrl.AddFile(file).ToString(), UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute)
		{
		}

		private static Url Of(string path)
		{
			return new Url(path, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
		}

		#region /// Static paths ///

		public static IUrl CodeBaseFolder { get; set; } = Of(AppDomain.CurrentDomain.BaseDirectory);
		public static IUrl ExecutablePath { get; set; }
		public static IUrl StartupPath { get; set; }
		public static IUrl CommonApplicationDataPath { get; set; }
		public static IUrl ApplicationTempPath { get; set; }
		public static IUrl UserApplicationDataPath { get; set; }
		public static IUrl UserDocumentsPath { get; set; }

		public static bool IsNullOrEmpty(IUrl url)
		{
			return url == null || url.IsEmpty;
		}

		public static IUrl GenerateTemporary(string name, string extension)
		{
			return (ApplicationTempPath ?? Of(Path.GetTempPath())).AddFile(name, extension);
		}

		public static Url GenerateTemporaryDirectory()
		{
			var folder = (Url)(ApplicationTempPath ?? Of(Path.GetTempPath())).AddFolder(Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder.mPath);
			return folder;
		}

		#endregion

		private string Folder
		{
			get { return IsEmpty || mPath.EndsWith("/") ? mPath : mPath + "/"; }
		}

		public bool IsEmpty => mPath.Length == 0;
		public string Name => Path.GetFileName(mPath.TrimEnd('/'));
		public string NameWithoutExtension => Path.GetFileNameWithoutExtension(Name);
		public string Extension => Path.GetExtension(Name).TrimStart('.');
		public string Host => new Uri(mPath).Host;
		public int Port => new Uri(mPath).Port;

		public IUrl ToFolder()
		{
			return IsEmpty || mPath.EndsWith("/") ? this : ToPopRight();
		}

		public IUrl ToPopRight()
		{
			string parent = Path.GetDirectoryName(mPath.TrimEnd('/'));
			return Of(string.IsNullOrEmpty(parent) || parent.EndsWith("/") ? parent : parent + "/");
		}

		public IUrl AddFolder(string name)
		{
			return Of(Folder + name.Trim('/') + "/");
		}

		public IUrl AddFile(string name)
		{
			return Of(Folder + name);
		}

		public IUrl AddFile(string name, string extension)
		{
			return AddFile(name + "." + extension);
		}

		public IUrl ToRelative(IUrl baseUrl)
		{
			string folder = (baseUrl as Url)?.Folder;

			if (string.IsNullOrEmpty(folder) || !Path.IsPathRooted(mPath))
			{
				return this;
			}

			Uri relative = new Uri("file://" + folder).MakeRelativeUri(new Uri("file://" + mPath));
			return Of(Uri.UnescapeDataString(relative.ToString()));
		}

		public string ToRelativeFileName(IUrl baseUrl)
		{
			return Path.ChangeExtension(ToRelative(baseUrl).ToString(), null);
		}

		public IUrl ToAbsolute(IUrl baseUrl)
		{
			if (IsEmpty || Path.IsPathRooted(mPath))
			{
				return this;
			}

			return Of(Path.GetFullPath(((Url)baseUrl).Folder + mPath).TrimEnd('/') + (mPath.EndsWith("/") ? "/" : ""));
		}

		public IUrl ToExtension(string extension)
		{
			return Of(Path.ChangeExtension(mPath, extension));
		}

		public IUrl ToReplacedPrefix(IUrl oldPrefix, IUrl newPrefix)
		{
			string prefix = oldPrefix.ToString();
			return mPath.StartsWith(prefix) ? Of(newPrefix + mPath.Substring(prefix.Length)) : this;
		}

		public string GetFileName()
		{
			return Name;
		}

		public bool HasExtensionIn(params string[] extensions)
		{
			return extensions.Any(e => e.Equals(Extension, StringComparison.OrdinalIgnoreCase));
		}

		public string ToFileSystemPath()
		{
			return mPath;
		}

		public bool DoesFileExist()
		{
			return File.Exists(mPath);
		}

		public bool DoesDirectoryExist()
		{
			return Directory.Exists(mPath);
		}

		public override string ToString()
		{
			return mPath;
		}

		public override bool Equals(object obj)
		{
			return obj is Url other && other.mPath == mPath;
		}

		public override int GetHashCode()
		{
			return mPath.GetHashCode();
		}
	}

	public class UrlList : List<IUrl>
	{
	}
}
