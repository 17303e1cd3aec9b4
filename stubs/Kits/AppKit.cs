// Stands in for the maker's AppKit and WpfKit libraries: the shared application, its product configuration and string and list extensions.
using System;
using System.Collections.Generic;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public class ProductConfiguration
	{
		public string Name { get; set; }
		public string Company { get; set; }
		public string Version { get; set; }
		public string AssemblyVersion { get; set; }
		public string ProgramVersion { get; set; }
		public string ProductKeyVersion { get; set; }
		public string ProductReleaseStatus { get; set; }
		public string ProductTitle { get; set; }
		public DateTime ReleaseDate { get; set; }
		public int TrialVersion { get; set; }
		public int TrialLength { get; set; }
		public Brand Brand { get; set; }
	}

	public class Application
	{
		public static Application Shared { get; } = new Application();
		public ProductConfiguration ProductConfiguration { get; set; }
		public object FontCreator { get; set; }

		public static ITorbeTraContainer InitAppIocContainer()
		{
			return new TorbeTraContainer();
		}
	}

	public static class AppComponentLoader
	{
		/// <summary>
		/// The SharePoint file-system plug-in is not installed here, so there is none to load.
		/// </summary>
		public static IControlProvider TryLoadSharePointFileSystem()
		{
			return null;
		}
	}

	public class AppKitException : Exception
	{
		public AppKitException(string message)
			: base(message)
		{
		}
	}
}

namespace TELTATRO.AppKit.Extensions
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		public static bool ContainsIgnoreCase(this string value, string part)
		{
			return value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool EqualsIgnoreCase(this string value, string other)
		{
			return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
		}

		public static IEnumerable<T> ReverseFast<T>(this IList<T> list)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				yield return list[i];
			}
		}
	}
}

namespace TELTATRO.WpfKit
{
	/// <summary>
	/// A plain stand-in for the font creator, which renders fonts for a desktop host.
	/// </summary>
	public class WpfFont
	{
		public class Creator
		{
			public static Creator Shared { get; } = new Creator();
		}
	}
}
