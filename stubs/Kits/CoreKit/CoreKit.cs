// Stands in for the maker's CoreKit library: strings, global values, branding, exceptions and the service container.
using System;
using System.Collections.Generic;
using System.Configuration;

namespace TELTATRO.CoreKit
{
	public class StringList : List<string>
	{
	}

	/// <summary>
	/// There are no string tables: every lookup returns the fallback text the caller passes.
	/// </summary>
	public abstract class StringManager
	{
		public static string Get(Type owner, int id, string text)
		{
			return text;
		}

		public static string Get(StringList languages, Type owner, int id, string text)
		{
			return text;
		}

		public static string GetSL(Type owner, int id, string text)
		{
			return text;
		}
	}

	public static class GlobalVariables
	{
		public static string ProgramVersion { get; set; }
		public static string ProgramVersionValue { get; set; }
		public static string ReleaseStatus { get; set; }
		public static string ProgramTitle { get; set; }
		public static bool DisableMissingAssemblyExceptions { get; set; }
		public static bool IsRunningOnMono => Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// Read from the application's config file (appSettings key "IsTorbeTraCentralInstance").
		/// </summary>
		public static bool IsTorbeTraCentralInstance { get; set; } = bool.TryParse(ConfigurationManager.AppSettings["IsTorbeTraCentralInstance"], out bool value) && value;
	}

	public class Brand
	{
		public string Name { get; set; }
	}

	public static class Branding
	{
		public static string Name { get; set; }
		public static string Version { get; set; }
		public static Version ApplicationVersion { get; set; }
	}

	public static class ExceptionHelper
	{
		public static Exception UnwrapAggregateException(Exception ex)
		{
			return ex is AggregateException aggregate ? aggregate.Flatten().InnerException : ex;
		}
	}

	public interface ITorbeTraContainer
	{
		void AddRegistry(object registry);
	}

	/// <summary>
	/// A plain stand-in for the dependency-injection container: it only keeps the registries.
	/// </summary>
	public class TorbeTraContainer : ITorbeTraContainer
	{
		private readonly List<object> mRegistries = new List<object>();

		public static ITorbeTraContainer Shared { get; set; }

		public void AddRegistry(object registry)
		{
			mRegistries.Add(registry);
		}
	}
}
