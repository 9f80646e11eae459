// Host stand-in: the host IDE's component manager, which knows the plug-in assemblies and resolves what they
// reference. The stand-in reads an assembly's own references from the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace _3S.ElreVia.Core.Components
{
	/// <summary>Marks an assembly as a plug-in and gives its type GUID.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class PlugInGuidAttribute : Attribute
	{
		public PlugInGuidAttribute(string guid) => Guid = new Guid(guid);

		public Guid Guid { get; }
	}

	public class FileIsNotAPlugInException : Exception
	{
		public FileIsNotAPlugInException(string message, Exception reason)
			: base(message, reason) => Reason = reason;

		/// <summary>Why the file is no plug-in, e.g. a BadImageFormatException for a file that is no .NET assembly.</summary>
		public Exception Reason { get; }
	}

	public class ComponentManager
	{
		public static ComponentManager Singleton { get; } = new ComponentManager();

		/// <summary>
		/// The plug-in's assembly name; throws FileIsNotAPlugInException for a file that is no .NET assembly or an
		/// assembly that carries no PlugInGuidAttribute.
		/// </summary>
		public AssemblyName GetPlugInInformation(string path)
		{
			AssemblyName name;
			try
			{
				name = AssemblyName.GetAssemblyName(path);
			}
			catch (BadImageFormatException ex)
			{
				throw new FileIsNotAPlugInException($"'{path}' is not a plug-in: {ex.Message}", ex);
			}
			if (!HasPlugInGuid(path))
				throw new FileIsNotAPlugInException($"'{path}' is not a plug-in: it carries no {nameof(PlugInGuidAttribute)}.", null);
			return name;
		}

		/// <summary>Whether the assembly carries the PlugInGuidAttribute, read from its metadata without loading it.</summary>
		private static bool HasPlugInGuid(string path)
		{
			using (var pe = new PEReader(File.OpenRead(path)))
			{
				var reader = pe.GetMetadataReader();
				return reader.GetAssemblyDefinition().GetCustomAttributes()
					.Select(handle => reader.GetCustomAttribute(handle).Constructor)
					.Where(constructor => constructor.Kind == HandleKind.MemberReference)
					.Select(constructor => reader.GetMemberReference((MemberReferenceHandle)constructor).Parent)
					.Where(type => type.Kind == HandleKind.TypeReference)
					.Select(type => reader.GetTypeReference((TypeReferenceHandle)type))
					.Any(type => reader.GetString(type.Namespace) + "." + reader.GetString(type.Name) == typeof(PlugInGuidAttribute).FullName);
			}
		}

		/// <summary>
		/// The plug-in itself and the assemblies it references, except those of the framework: found next to the
		/// plug-in, or not found (these are also given in unresolved).
		/// </summary>
		public ICollection<ReferencedAssembly> ResolvePluginDependencies(string path, out ICollection<ReferencedAssembly> unresolved)
		{
			GetPlugInInformation(path);
			var result = new List<ReferencedAssembly> { new ReferencedAssembly(ReferencedAssembly.AssemblyResolutionType.AlreadyInSameDir, Path.GetFullPath(path), "The plug-in itself.") };
			unresolved = new List<ReferencedAssembly>();
			var folder = Path.GetDirectoryName(Path.GetFullPath(path));
			foreach (var reference in Assembly.ReflectionOnlyLoadFrom(path).GetReferencedAssemblies())
			{
				var location = Path.Combine(folder, reference.Name + ".dll");
				if (File.Exists(location))
				{
					result.Add(new ReferencedAssembly(ReferencedAssembly.AssemblyResolutionType.AlreadyInSameDir, location, $"{reference.Name} lies next to the plug-in."));
				}
				else if (!IsFrameworkAssembly(reference))
				{
					var missing = new ReferencedAssembly(ReferencedAssembly.AssemblyResolutionType.NotFound, null, $"The referenced assembly {reference.FullName} was not found.");
					result.Add(missing);
					unresolved.Add(missing);
				}
			}
			return result;
		}

		private static bool IsFrameworkAssembly(AssemblyName reference)
		{
			try
			{
				// Mono keeps mscorlib in its runtime folder, outside the GAC.
				var assembly = Assembly.ReflectionOnlyLoad(reference.FullName);
				return assembly.GlobalAssemblyCache || Path.GetDirectoryName(assembly.Location) == Path.GetDirectoryName(typeof(object).Assembly.Location);
			}
			catch (Exception ex) when (ex is IOException || ex is BadImageFormatException)
			{
				return false;
			}
		}

		public class ReferencedAssembly
		{
			public enum AssemblyResolutionType
			{
				InAttributedDir,
				InSystemDir,
				AlreadyInSameDir,
				NotFound,
			}

			public class RelatedFile
			{
				/// <summary>The file's path relative to the assembly's folder, backslash-separated.</summary>
				public string RelPath { get; set; }
			}

			public ReferencedAssembly(AssemblyResolutionType resolutionType, string location, string explanation)
			{
				ResolutionType = resolutionType;
				Location = location;
				Explanation = explanation;
			}

			public AssemblyResolutionType ResolutionType { get; }

			public string Location { get; }

			public string Explanation { get; }

			/// <summary>Files that belong to the assembly (satellite assemblies and the like); the stand-in finds none.</summary>
			public List<RelatedFile> RelatedFiles { get; } = new List<RelatedFile>();
		}
	}
}
