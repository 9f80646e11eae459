// Host stand-in: the host IDE's managed-library manager and its library placeholder resolution, as far as the
// Package Designer uses them. The stand-in's classes are in DeviceRepository.cs.
using System.Collections.Generic;
using _3S.ElreVia.Core.TargetSettings;

namespace _3S.ElreVia.LibManObject
{
	/// <summary>A library installed in one of the library repositories.</summary>
	public interface IManagedLibrary
	{
		/// <summary>"Name, Version (Vendor)".</summary>
		string DisplayName { get; }

		/// <summary>The libraries this one references, as display names or "#Placeholder[#ResolverGuid]".</summary>
		IEnumerable<string> Dependencies { get; }
	}

	public interface IManagedLibraryRepository
	{
	}

	public interface IManagedLibraryManager8
	{
		/// <summary>The installed library of this display name, or null.</summary>
		IManagedLibrary FindLibrary(string displayName, out IManagedLibraryRepository repository);

		/// <summary>The library's file in its repository.</summary>
		string GetFilePath(IManagedLibrary library);
	}
}

namespace _3S.ElreVia.Core.LanguageModel
{
	/// <summary>Resolves a library placeholder, with a device's target settings, to a library display name.</summary>
	public interface ILibraryPlaceholderResolution
	{
		string ResolvePlaceholder(ITargetSettings targetSettings, string placeholder, string displayName, out string resolution);
	}
}
