// Stands in for the maker's CatapultProjectKit library: target, batch target and target output files.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TELTATRO.CoreKit;
using TELTATRO.Xml;

namespace TELTATRO.CatapultProjectKit
{
	/// <summary>
	/// A target file: <c>&lt;CatapultTarget Type="output type"&gt;</c> with
	/// <c>&lt;Destination Path="x.fldes" Publish="true" SearchDestination="y.fldes"/&gt;</c> and
	/// <c>&lt;Variable Name="Set.Name"&gt;value&lt;/Variable&gt;</c> elements.
	/// </summary>
	public class CatapultTargetFile : XmlFile
	{
		public CatapultTargetFile(CatapultProject project)
			: base("CatapultTarget")
		{
			Project = project;
		}

		public static string Extension => "fltar";

		public CatapultProject Project { get; }
		public string Name => SourceUrl.NameWithoutExtension;
		public string OutputType => Attribute("Type");
		public bool IsWebHelpMobile => OutputType == "WebHelpMobile";
		public IUrl OutputFolder => Project.OutputFolder.AddFolder(RelativeName);
		public IUrl OutputRecordUrl => Project.OutputFolder.AddFile(RelativeName, "mcoutput");

		private string RelativeName => SourceUrl.ToRelativeFileName(Project.TargetFolder);

		#region /// Languages and search ///

		public string LanguageOverride { get; set; }
		public bool TranslateOutput => BoolAttribute("TranslateOutput");
		public List<string> TargetLanguages => (Attribute("Languages") ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
		public bool IsElasticsearch => BoolAttribute("Elasticsearch");
		public string ESGuidBase => Attribute("ESGuidBase");

		public string GetTargetLanguage(bool includeOverride)
		{
			return (includeOverride ? LanguageOverride : null) ?? Attribute("Language");
		}

		/// <summary>
		/// The plain format names no language projects.
		/// </summary>
		public IUrl GetProjectForTargetLanguage(string language)
		{
			return null;
		}

		public IUrl GetSearchDestinationFile(IUrl destination)
		{
			string search = GetDestinations().FirstOrDefault(d => d.DestinationPath.Equals(destination))?.SearchDestination;
			return search == null ? null : new Url(search, UrlParseOptions.UseFileSystem, System.UriKind.Absolute);
		}

		#endregion

		public TargetDestinationList GetDestinations()
		{
			var list = new TargetDestinationList();

			foreach (var element in Elements("Destination"))
			{
				bool.TryParse(element.GetAttribute("Publish"), out bool publish);
				string search = element.GetAttribute("SearchDestination");
				list.Add(new TargetDestination(Project.BaseUrl, Project.DestinationFolder, element.GetAttribute("Path"), publish, search.Length == 0 ? null : search, null, false, null));
			}

			return list;
		}

		/// <summary>
		/// The record of the last build, or null when the target was never built.
		/// </summary>
		public CatapultTargetOutputFile LoadOutputFile()
		{
			if (!OutputRecordUrl.DoesFileExist())
			{
				return null;
			}

			var output = new CatapultTargetOutputFile();
			output.Load(OutputRecordUrl);
			return output;
		}

		/// <summary>
		/// Replaces each <c>[%=Set.Name%]</c> with the target's value; an unknown name stays as written.
		/// </summary>
		public string ProcessVariableText(string text, CatapultTargetFile target)
		{
			var variables = target.Elements("Variable").ToDictionary(v => v.GetAttribute("Name"), v => v.InnerText);
			return Regex.Replace(text, @"\[%=(.+?)%\]", m => variables.TryGetValue(m.Groups[1].Value, out string value) ? value : m.Value);
		}
	}

	public class CatapultTargetOutputFile : XmlFile
	{
		public CatapultTargetOutputFile()
			: base("CatapultTargetOutput")
		{
		}

		public IUrl GeneratedTarget
		{
			get
			{
				string path = Attribute("GeneratedTarget");
				return path == null ? null : new Url(path, UrlParseOptions.UseFileSystem, System.UriKind.Absolute);
			}
			set
			{
				Document.DocumentElement.SetAttribute("GeneratedTarget", value?.ToFileSystemPath());
			}
		}
	}

	/// <summary>
	/// A batch target: <c>&lt;Target Name="x" Build="true" Publish="false"/&gt;</c> elements.
	/// </summary>
	public class CatapultBatchTargetFile : XmlFile
	{
		public CatapultBatchTargetFile()
			: base("CatapultBatchTarget")
		{
		}

		public List<ProcessTarget> Targets => Elements("Target").Select(e => new ProcessTarget(e.GetAttribute("Name"))
		{
			Build = e.GetAttribute("Build") == "true",
			Publish = e.GetAttribute("Publish") == "true"
		}).ToList();
	}

	/// <summary>
	/// A target to process; it builds by default and publishes only when asked.
	/// </summary>
	public class ProcessTarget
	{
		public ProcessTarget(string name)
		{
			Name = name;
			Build = true;
		}

		public string Name { get; }
		public bool Build { get; set; }
		public bool Publish { get; set; }
		public string ParentTarget { get; set; }
		public bool HasBuilt { get; set; }
		public bool HasPublished { get; set; }
		public System.DateTime LastBuilt { get; set; }
		public System.DateTime LastPublished { get; set; }
	}
}
