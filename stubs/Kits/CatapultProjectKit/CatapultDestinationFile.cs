// Stands in for the maker's CatapultProjectKit library: destinations, the target's destination list and the log file.
using System;
using System.Collections.Generic;
using TELTATRO.CommonInterfacesKit.SourceControl;
using TELTATRO.CoreKit;
using TELTATRO.PublishingKit;
using TELTATRO.Xml;

namespace TELTATRO.CatapultProjectKit
{
	/// <summary>
	/// A destination file: <c>&lt;CatapultDestination PublishType="file|ftp|sftp|central"
	/// Directory="…" Host="…" Port="…" AnonymousLogin="…"&gt;</c> with transport settings as
	/// <c>&lt;Setting Name="…" Value="…"/&gt;</c> elements.
	/// </summary>
	public class CatapultDestinationFile : XmlFile
	{
		public CatapultDestinationFile(CatapultProject project)
			: base("CatapultDestination")
		{
			Project = project;
		}

		public CatapultProject Project { get; }
		public string PublishType => Attribute("PublishType");
		public string Host => Attribute("Host");
		public string Directory => Attribute("Directory");
		public string Url => Attribute("Url");
		public string Database => Attribute("Database");
		public int? Port => int.TryParse(Attribute("Port"), out int port) ? port : (int?)null;
		public bool PublishChangedOnly => BoolAttribute("PublishChangedOnly");
		public bool RemoveStaleFiles => BoolAttribute("RemoveStaleFiles");
		public bool AnonymousLogin => BoolAttribute("AnonymousLogin");
		public bool BasicLogin => BoolAttribute("BasicLogin");
		public bool UploadLogFile => BoolAttribute("UploadLogFile");
		public PublishConnectionModes ConnectionMode => Enum.TryParse(Attribute("ConnectionMode"), out PublishConnectionModes mode) ? mode : PublishConnectionModes.Passive;

		public Dictionary<string, string> GetSettings()
		{
			var settings = new Dictionary<string, string>();

			foreach (var element in Elements("Setting"))
			{
				settings[element.GetAttribute("Name")] = element.GetAttribute("Value");
			}

			return settings;
		}

		/// <summary>
		/// The destination's key under the program's registry root, where its stored credentials live.
		/// </summary>
		public Registry GetDestinationRegistry()
		{
			var path = new PropertyPath();
			path.AddRange(Registry.Shared.Path);
			path.Add("Destinations");
			path.Add(SourceUrl.NameWithoutExtension);
			return new Registry(path);
		}
	}

	/// <summary>
	/// A destination the target selects. Paths are relative to the project's destination folder.
	/// </summary>
	public class TargetDestination
	{
		/// <param name="profile">"path|publish|search destination path".</param>
		public TargetDestination(string profile)
		{
			string[] parts = profile.Split('|');
			DestinationPath = new Url(parts[0], UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
			Publish = parts.Length > 1 && parts[1] == "true";
			SearchDestinationPath = parts.Length > 2 && parts[2].Length > 0 ? parts[2] : null;
		}

		public TargetDestination(IUrl baseUrl, IUrl destinationFolder, string destinationPath, bool publish, string searchDestinationPath, string comment, bool isDefault, string language)
		{
			mDestinationFolder = destinationFolder;
			DestinationPath = (Url)new Url(destinationPath, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute).ToAbsolute(destinationFolder);
			Publish = publish;
			SearchDestinationPath = searchDestinationPath;
			Language = language;
		}

		private readonly IUrl mDestinationFolder;

		public Url DestinationPath { get; }
		public bool Publish { get; }
		public string Language { get; }
		public string SearchDestinationPath { get; }
		public string Destination => DestinationPath.ToString();

		public string SearchDestination
		{
			get
			{
				if (SearchDestinationPath == null)
				{
					return null;
				}

				var search = new Url(SearchDestinationPath, UrlParseOptions.UseFileSystem, UriKind.RelativeOrAbsolute);
				return (mDestinationFolder == null ? search : search.ToAbsolute(mDestinationFolder)).ToString();
			}
		}
	}

	public class TargetDestinationList : List<TargetDestination>
	{
	}

	/// <summary>
	/// A build or export log: messages, warnings and errors under one root.
	/// </summary>
	public class LogFile : XmlFile
	{
		public LogFile()
			: base("CatapultLog")
		{
		}

		public static string Extension => "mclog";
		public string MessageNodeName => "Messages";
		public string WarningsNodeName => "Warnings";
		public string ErrorsNodeName => "Errors";

		public void SetSourceControlInfo(ISourceControlProject project)
		{
			if (project.SourceControlProvider != null)
			{
				Document.DocumentElement.SetAttribute("SourceControl", project.SourceControlProvider);
			}
		}
	}
}

namespace TELTATRO.CatapultProjectFlareKit
{
	public class CatapultProductConfiguration : AppKit.ProductConfiguration
	{
		public CatapultProductConfiguration()
		{
			Name = "Catapult";
			Company = "TELTATRO";
			Version = "1.0";
			AssemblyVersion = "1.0.0.0";
			ProgramVersion = "1";
			ProductKeyVersion = "1";
			ProductReleaseStatus = "Release";
			ProductTitle = "Catapult Console Compiler";
			ReleaseDate = new DateTime(2026, 1, 1);
			TrialLength = 30;
			Brand = new CoreKit.Brand { Name = Name };
		}
	}
}
