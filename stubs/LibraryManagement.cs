// Host stand-in: the host IDE's library manager and library-dependency inspection, as far as the plug-ins use them.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using _3S.ElreVia.LibManObject;
using _3S.ElreVia.LibraryDependencyInspection;

namespace _3S.ElreVia.LibManObject
{
	/// <summary>The library manager object of an application.</summary>
	public interface ILibManObject
	{
	}

	public interface ILibraryLoader3
	{
		/// <summary>Splits "Name, Version (Vendor)"; false for anything else.</summary>
		bool ParseDisplayName(string displayName, out string name, out string version, out string vendor);
	}
}

namespace _3S.ElreVia.LibraryDependencyInspection
{
	/// <summary>The library a placeholder resolves to; ToString gives "Name, Version (Vendor)".</summary>
	public interface IResolutionInfo
	{
		string LibraryName { get; }

		string Version { get; }

		string Vendor { get; }
	}

	public interface IPlaceholderResolutionInfo
	{
		string Placeholder { get; }

		IResolutionInfo ResolutionInfo { get; }
	}

	/// <summary>The property that records, on the inspected object, which library each placeholder resolved to.</summary>
	public interface ILibraryDependencyInspectionProperty
	{
		IDictionary<string, string> PlaceholderResolution { get; }

		void SetNewResolution(string placeholderName, string resolution);

		void RemoveResolution(string placeholderName);
	}

	/// <summary>What a placeholder provider registers: its property type, how to create it, and the placeholders it resolves.</summary>
	public interface ILibraryDependencyInspectionPlaceholderResolutionInfo
	{
		Type AttributeType { get; }

		Func<ILibraryDependencyInspectionProperty> PropertyCreator { get; }

		IEnumerable<IPlaceholderResolutionInfo> PlaceholderResolutionInfos { get; }
	}

	public interface ILibManCollectorPropertiesProvider
	{
		void RegisterPlaceholderProvider(ILibraryDependencyInspectionPlaceholderResolutionInfo info);
	}
}

namespace _3S.ElreVia.HostStandIn
{
	/// <summary>The stand-in's library loader: parses display names.</summary>
	public class LibraryLoader : ILibraryLoader3
	{
		private static readonly Regex s_displayName = new Regex(@"^\s*([^,()]*[^,()\s])\s*,\s*([^,()\s]+)\s*\(([^()]*[^()\s])\s*\)\s*$");

		public bool ParseDisplayName(string displayName, out string name, out string version, out string vendor)
		{
			var match = s_displayName.Match(displayName ?? string.Empty);
			name = match.Success ? match.Groups[1].Value : null;
			version = match.Success ? match.Groups[2].Value : null;
			vendor = match.Success ? match.Groups[3].Value : null;
			return match.Success;
		}
	}

	/// <summary>The stand-in's library-dependency collector: keeps every registration, in order.</summary>
	public class LibManCollector : ILibManCollectorPropertiesProvider
	{
		public List<ILibraryDependencyInspectionPlaceholderResolutionInfo> Registrations { get; } = new List<ILibraryDependencyInspectionPlaceholderResolutionInfo>();

		public void RegisterPlaceholderProvider(ILibraryDependencyInspectionPlaceholderResolutionInfo info) => Registrations.Add(info);
	}
}
