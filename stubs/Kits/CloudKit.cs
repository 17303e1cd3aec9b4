// Stands in for the maker's CloudApiKit and CloudKit libraries: connector models, the Central server's address and the dependency-injection registries.
using System.Collections.Generic;
using System.Configuration;

namespace TELTATRO.CloudApiKit
{
	/// <summary>
	/// A plain stand-in for the library's dependency-injection registry.
	/// </summary>
	public class DependencyInjectionRegistry
	{
	}

	/// <summary>
	/// A plain stand-in for the library's console dependency-injection registry.
	/// </summary>
	public class ConsoleDependencyInjectionRegistry
	{
	}
}

namespace TELTATRO.CloudKit
{
	/// <summary>
	/// A plain stand-in for the library's dependency-injection registry.
	/// </summary>
	public class DependencyInjectionRegistry
	{
	}
}

namespace TELTATRO.CloudApiKit.Models
{
	public class MadCloudServerModel
	{
		public string Login { get; set; }
	}
}

namespace TELTATRO.CloudApiKit.Helpers
{
	using TELTATRO.CloudApiKit.Models;

	/// <summary>
	/// The Central server's login address comes from the config file's "CentralLogin" setting and
	/// is this machine by default.
	/// </summary>
	public class MadCloudServerAddresses
	{
		public MadCloudServerModel SelectedServer => new MadCloudServerModel { Login = ConfigurationManager.AppSettings["CentralLogin"] ?? "https://localhost/" };
	}
}

namespace TELTATRO.CloudApiKit.Models.Publication
{
	public class ConnectorModel
	{
		/// <summary>
		/// host[:port], without a scheme.
		/// </summary>
		public string Url { get; set; }

		/// <summary>
		/// A publish method name, such as File or Ftp.
		/// </summary>
		public string ConnectionType { get; set; }

		/// <summary>
		/// <see cref="ConnectorSettingsModel"/> as JSON.
		/// </summary>
		public string Settings { get; set; }
	}

	public class ConnectorSettingsModel
	{
		public Dictionary<string, string> Properties { get; set; }
		public Dictionary<string, string> Secrets { get; set; }
	}
}
