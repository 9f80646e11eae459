// Host stand-in: the host IDE's language model and its placeholder resolution, as far as the plug-ins use them.
using System;
using System.Collections.Generic;
using _3S.ElreVia.Core.TargetSettings;

namespace _3S.ElreVia.Core.LanguageModel
{
	/// <summary>One compiled signature (a POU, a type, ...).</summary>
	public interface ISignature
	{
		/// <summary>The display name of the library the signature comes from; null or empty for the application's own code.</summary>
		string LibraryPath { get; }
	}

	/// <summary>The result of compiling one application.</summary>
	public interface ICompileContext
	{
		IEnumerable<ISignature> AllSignatures { get; }
	}

	public interface ILanguageModelManager
	{
		/// <summary>The compile context of the application, or null when it is not compiled or has been cleaned.</summary>
		ICompileContext GetCompileContext(Guid applicationGuid);
	}

	/// <summary>A plug-in that resolves library placeholders which the device's own resolution leaves open.</summary>
	public interface ISecondLevelPlaceholderResolution2
	{
		string ResolvePlaceholder(ITargetSettings targetSettings, Guid typeGuidFirstLevelResolver, string placeholderName, string defaultLibrary, out string defaultNamespace);

		string ResolvePlaceholder(ITargetSettings targetSettings, Guid typeGuidFirstLevelResolver, string placeholderName, string defaultLibrary, out string defaultNamespace, out string resolutionInfo);
	}
}
