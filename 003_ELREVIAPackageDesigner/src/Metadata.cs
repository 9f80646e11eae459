/*
 * Reads a DLL's metadata through PEReader without loading the assembly. GetTypeGuidAndVersion
 * takes the assembly version, then scans the assembly-level custom attributes for one whose type
 * is named PlugInGuidAttribute and parses the first constructor value, obtained via
 * GetParameterValues, as a Guid.
 */
using _3S.ElreVia.Utilities;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using static System.Reflection.Metadata.PEReaderExtensions;

namespace ELREVIA.PackageDesigner
{
    [ExcludeFromCodeCoverage]
    internal static class Metadata
    {
        public static ImmutableArray<string> GetParameterValues(this CustomAttribute customAttribute, MetadataReader reader)
        {
            // Attributes whose constructor is a method definition in the same assembly, rather
            // than a member reference, are refused with an exception.
            if (customAttribute.Constructor.Kind != HandleKind.MemberReference)
                throw new InvalidOperationException();

            var memberReference = reader.GetMemberReference((MemberReferenceHandle)customAttribute.Constructor);
            var signatureTypeProvider = new StringParameterValueTypeProvider(reader, customAttribute.Value);
            // The signature is decoded with StringParameterValueTypeProvider, so the returned
            // array holds whatever that provider yields for each constructor parameter.
            var methodSignature = memberReference.DecodeMethodSignature(signatureTypeProvider, null);

            return methodSignature.ParameterTypes;
        }

        /// <summary>
        /// Get Guid and name of an assembly from the dll file. It should be PlugIn Guid attribute.
        /// </summary>
        /// <param name="path">Path to the dll file.</param>
        /// <param name="typeGuid">Guid of the plugin.</param>
        /// <param name="version">Version of the plugin.</param>
        /// <returns>True if the Guid found, false otherwise.</returns>
        internal static bool GetTypeGuidAndVersion(string path, out Guid typeGuid, out Version version)
        {
            version = new Version();
            typeGuid = Guid.Empty;

            // A missing or empty path returns false with Guid.Empty and an empty Version already
            // set.
            if (string.IsNullOrEmpty(path) || !AuthFile.Exists(path))
            {
                return false;
            }

            try
            {
                using (var fileStream = AuthFile.OpenRead(path))
                {
                    using var peReader = new PEReader(fileStream);
                    var metadataReader = peReader.GetMetadataReader();
                    var assemblyDefinition = metadataReader.GetAssemblyDefinition();

                    version = assemblyDefinition.Version;

                    var customAttributes = assemblyDefinition.GetCustomAttributes()
                       .Select(metadataReader.GetCustomAttribute);
                    foreach (var customAttribute in customAttributes)
                    {
                        // These casts expect a member-reference constructor whose parent is a type
                        // reference; any other handle kind throws, and the catch below turns that
                        // into false.
                        var memberReference = metadataReader.GetMemberReference((MemberReferenceHandle)customAttribute.Constructor);
                        var typeReference = metadataReader.GetTypeReference((TypeReferenceHandle)memberReference.Parent);
                        if (metadataReader.GetString(typeReference.Name).Equals("PlugInGuidAttribute", StringComparison.InvariantCulture))
                        {
                            // If the first value is missing or not a valid Guid, the scan stops
                            // and false is returned with typeGuid left as Guid.Empty.
                            if (!Guid.TryParse(customAttribute.GetParameterValues(metadataReader).FirstOrDefault(), out typeGuid))
                            {
                                break;
                            }

                            return true;
                        }
                    }
                }
            }
            catch
            {
                // Any read or decode failure yields false, although version may already hold the
                // value read from the assembly definition.
                return false;
            }

            return false;
        }
    }
}
