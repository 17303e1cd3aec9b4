// Stands in for the maker's CoreKit library: settings stored in the registry that Mono provides.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// A registry path: the hive ("CurrentUser" or "LocalMachine") followed by its key names.
	/// </summary>
	public class PropertyPath : List<string>
	{
	}

	public class Registry : IDisposable
	{
		public static Registry Shared { get; set; }

		public Registry(PropertyPath path)
		{
			Path = path;
			RegistryKey hive = path[0] == "LocalMachine" ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
			RootKey = Open(hive, string.Join("\\", path.Skip(1)));
		}

		public PropertyPath Path { get; }
		public RegistryKey RootKey { get; }

		protected virtual RegistryKey Open(RegistryKey hive, string name)
		{
			return hive.CreateSubKey(name);
		}

		public object GetValue(string name)
		{
			return RootKey?.GetValue(name);
		}

		public void Dispose()
		{
			RootKey?.Dispose();
		}
	}

	public class ReadOnlyRegistry : Registry
	{
		public ReadOnlyRegistry(PropertyPath path)
			: base(path)
		{
		}

		protected override RegistryKey Open(RegistryKey hive, string name)
		{
			return hive.OpenSubKey(name);
		}
	}
}
