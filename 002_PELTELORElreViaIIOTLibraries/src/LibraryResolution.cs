/*
 * Holds the name, version, vendor and default namespace that identify one resolved library, all
 * set once at construction, and formats the first three as text.
 */
using System;
using System.Globalization;
using _3S.ElreVia.LibraryDependencyInspection;

namespace PELTELOR.ElreVia.IIOTLibraries
{
    class LibraryResolution : IResolutionInfo, IFormattable
    {
        internal LibraryResolution(string stLibraryName, string stVersion, string stVendor, string stDefaultNamespace)
        {
            this.LibraryName = stLibraryName;
            this.Version = stVersion;
            this.Vendor = stVendor;
            this.DefaultNamespace = stDefaultNamespace;
        }

        public string LibraryName { get; }

        public string Version { get; }

        public string Vendor { get; }

        internal string DefaultNamespace { get; }

        public override string ToString()
        {
            return this.ToString("G", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null or empty format becomes "G", compared case-insensitively; any other format throws
        /// FormatException, and formatProvider is never read.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "G";
            }
            if (format.ToUpperInvariant() != "G")
            {
                throw new FormatException(string.Format("The {0} format string is not supported.", format));
            }

            // For example, name "Core", version "1.2" and vendor "V" give "Core, 1.2 (V)";
            // DefaultNamespace is left out.
            return this.LibraryName + ", " + this.Version + " (" + this.Vendor + ")";
        }
    }
}
