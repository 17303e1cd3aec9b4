// Stands in for the maker's Xml and XmlKit libraries: XML files and the node helpers the program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.Xml
{
	/// <summary>
	/// An XML document loaded from, or saved to, a file.
	/// </summary>
	public class XmlFile
	{
		public XmlFile(string rootName)
		{
			Document.AppendChild(Document.CreateElement(rootName));
		}

		public XmlDocument Document { get; } = new XmlDocument();
		public IUrl SourceUrl { get; protected set; }

		public virtual void Load(IUrl url)
		{
			SourceUrl = url;
			Document.Load(url.ToFileSystemPath());
		}

		/// <summary>
		/// The root element's attribute, or null when it is absent or empty.
		/// </summary>
		protected string Attribute(string name)
		{
			string value = Document.DocumentElement.GetAttribute(name);
			return value.Length == 0 ? null : value;
		}

		protected bool BoolAttribute(string name)
		{
			return bool.TryParse(Attribute(name), out bool value) && value;
		}

		protected IEnumerable<XmlElement> Elements(string name)
		{
			return Document.DocumentElement.GetElementsByTagName(name).Cast<XmlElement>();
		}
	}
}

namespace TELTATRO.XmlKit
{
	public class XmlNodeCreator
	{
		public XmlNodeCreator(string name)
		{
			var document = new XmlDocument();
			Node = document.AppendChild(document.CreateElement(name));
		}

		public XmlNode Node { get; }
	}

	public static class XmlNodeExtensions
	{
		public static void SetAttribute(this XmlNode node, string name, object value)
		{
			((XmlElement)node).SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The first child element with the name, created when there is none.
		/// </summary>
		public static XmlNode AcquireChild(this XmlNode node, string name)
		{
			return node.SelectSingleNode(name) ?? node.AppendChild(node.OwnerDocument.CreateElement(name));
		}

		public static void Save(this XmlDocument document, IUrl url)
		{
			FileSystem.Shared.CreateDirectory(url.ToFolder());
			document.Save(url.ToFileSystemPath());
		}
	}
}
