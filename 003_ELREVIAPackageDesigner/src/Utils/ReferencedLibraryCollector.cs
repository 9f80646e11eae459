/*
 * Gathers the managed libraries a device needs, following their dependencies transitively. The
 * constructor creates the device object and looks up its target settings. Collect reads the
 * required libraries from the driver info of the device and of each connector, then adds the
 * placeholder libraries listed in the target settings. It resolves each required library, through
 * its placeholder where one is set, and walks dependencies recursively. Found libraries are kept
 * in _result keyed by display name, so each appears once, while names that cannot be found go to
 * the skipped list. Nothing here clears _result, so a second Collect adds to the earlier results.
 */
using System;
using System.Collections;
using System.Linq;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using _3S.ElreVia.Core.Device;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.LibManObject;
using _3S.ElreVia.Utilities;

namespace ELREVIA.PackageDesigner.Utils
{
    /// <summary>
    /// Utility class for collecting libs referenced by object
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class ReferencedLibraryCollector
    {
        /// <summary>
        /// Placeholder dependencies carrying this GUID are resolved without target settings; any
        /// other GUID requires them.
        /// </summary>
        private static readonly Guid GUID_VISULIBRARYRESOLVER = new Guid("{2717EB6A-DD07-4c66-8D8D-CACEBD7B18AE}");
        
        private readonly IObjectFactory _factory = APEnvironment.CreateDeviceObjectFactory();
        /// <summary>
        /// Maps display name to IManagedLibrary. It is shared by CheckTargetSettings and every
        /// recursive call, so a library reached along several paths is stored once.
        /// </summary>
        private readonly Hashtable _result = new Hashtable();
        private readonly IDeviceObject _device;
        private readonly ITargetSettings _targetSettings;
        
        
        /// <summary>
        /// The factory receives type, id and version. If the created object is not an
        /// IDeviceObject, _device stays null and Collect returns an empty sequence.
        /// </summary>
        public ReferencedLibraryCollector(IDeviceIdentification deviceIdentification)
        {
            _device = _factory.Create(new[] { deviceIdentification.Type.ToString(), deviceIdentification.Id, deviceIdentification.Version }) as IDeviceObject;
            _targetSettings = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceIdentification);
        }
        
        /// <summary>
        /// skippedLibs is created fresh on each call, even when nothing is collected. Only devices
        /// implementing IDeviceObject2 contribute libraries. Any exception ends collection early,
        /// and the caller still gets what was gathered up to that point.
        /// </summary>
        public IEnumerable<IManagedLibrary> Collect(out IList<string> skippedLibs)
        {
            skippedLibs = new LList<string>();
            if (_device == null)
            {
                return Enumerable.Empty<IManagedLibrary>();
            }

            try
            {
                var devObject = _device as IDeviceObject2;
                if (devObject != null)
                {
                    // Get the libs from the RequiredLibs element of the device description
                    var allRequiredLibs = new LList<IRequiredLib>();
                    // Device-level required libraries come first; connectors that are not
                    // IConnector2 add none.
                    devObject.DriverInfo.RequiredLibs.OfType<IRequiredLib>().ToLList().ForEach(p => allRequiredLibs.Add(p));

                    // Get the libs from the RequiredLibs element of the device connectors
                    foreach (var connector in devObject.Connectors)
                    {
                        var iConn = connector as IConnector2;
                        if (iConn != null)
                        {
                            iConn.DriverInfo.RequiredLibs.OfType<IRequiredLib>().ToLList().ForEach(p => allRequiredLibs.Add(p));
                        }
                    }

                    // Collect from TargetSettings
                    CheckTargetSettings(skippedLibs);

                    // Walk the IRequiredLib list loaded and gather all those
                    foreach (var iRequiredLib in allRequiredLibs)
                    {
                        // Resolve the why we need just the name of the required library
                        IManagedLibrary requiredLib = ResolveRequiredLib(_device.Connectors[0] as IIoProvider, iRequiredLib, _device);
                    
                        // A required library that cannot be resolved is reported by its LibName,
                        // not by its placeholder.
                        if (requiredLib != null)
                        {
                            CollectDependentLibrariesRec(_result, skippedLibs, requiredLib);
                        }
                        else
                        {
                            skippedLibs.Add(iRequiredLib.LibName);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Returns the values only, in Hashtable enumeration order rather than the order in
            // which they were found.
            return _result.Values.Cast<IManagedLibrary>();
        }

        /// <summary>
        /// Looks in section 'library-management', subsection 'placeholder-libraries', and treats
        /// each setting's default value as a library name to find. Found libraries are collected
        /// with their dependencies, and others are reported under that name. Nothing happens when
        /// there are no target settings.
        /// </summary>
        private void CheckTargetSettings(IList<string> skippedLibs)
        {
            if (_targetSettings != null)
            {
                foreach (var settingsSection in _targetSettings.Sections)
                {
                    if (settingsSection.Name == "library-management")
                    {
                        foreach (var settingsSubSection in settingsSection.SubSections)
                        {
                            if (settingsSubSection.Name == "placeholder-libraries")
                            {
                                foreach (var settingsSubSubSection in settingsSubSection.Settings)
                                {
                                    // Resolve placeholders
                                    // General TargetSetting placeholders in dependencies are not used here, as we need the placeholdername -> resolvedlibrary pair
									if (settingsSubSubSection != null && settingsSubSubSection.DefaultValue != null)
									{
										// The default value's text is the identifier passed to
										// FindLibrary and, on failure, the name added to
										// skippedLibs.
										string resolvedLibrary = settingsSubSubSection.DefaultValue.ToString();
                    
										// Try to find the library and collect its dependent libs
										IManagedLibraryRepository notused2;
										IManagedLibrary requiredLib = APEnvironment.ManagedLibraryMgr.FindLibrary(resolvedLibrary, out notused2);
										if (requiredLib != null)
										{
											CollectDependentLibrariesRec(_result, skippedLibs, requiredLib);
										}
										else
										{
											skippedLibs.Add(resolvedLibrary);
										}
									}
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A depth-first walk. Each library is added before its dependencies are visited, so cycles
        /// and repeats stop at the key check; e.g. A depending on B and B on A adds each once. A
        /// failure on one dependency is recorded and the loop goes on to the next.
        /// </summary>
        private void CollectDependentLibrariesRec(Hashtable allLibs, IList<string> skippedLibs, IManagedLibrary lib)
        {
            // Contained already => nothing to do
            if (allLibs.ContainsKey(lib.DisplayName))
            {
                return;
            }
            
            // Add to all libs
            allLibs[lib.DisplayName] = lib;

            // Loop all dependencies and add all to the given list and create the placeholder resolution if there is one
            foreach (string stDep in lib.Dependencies)
            {
                // An exception, e.g. a placeholder GUID that does not parse or missing target
                // settings, records the raw dependency string as skipped.
                try
                {
                    bool toIgnore;
                    bool unresolved;
                    string resolution;
                    // toIgnore marks an empty resolved name, and unresolved marks a placeholder
                    // that gave no name. Otherwise resolution holds the name that FindLibrary was
                    // asked for.
                    var depLib = LibraryFromDependency(stDep, out toIgnore, out unresolved, out resolution);

                    if (depLib != null)
                    {
                        CollectDependentLibrariesRec(allLibs, skippedLibs, depLib);
                    }
                    // If the library has not been resolved and should not be ignores, we add it to the missing list
                    else if (toIgnore == false)
                    {
                        if (unresolved)
                        {
                            // e.g. there is no PlaceholderResolution for the given GUID
                            skippedLibs.Add(stDep);
                        }
                        else
                        {
                            // Records the resolved name rather than the raw dependency string, so
                            // a placeholder shows what it resolved to.
                            skippedLibs.Add(resolution);
                        }
                    }
                }
                catch
                {
                    // ignored
                    skippedLibs.Add(stDep);
                }
            }
        }


        #region Methods copied from ProjectStoreElement and some others copied from ProjectStorageTable, PluginGroup and PluginReferenceList
        
        /// <summary>
        /// An unresolved name (null) returns null with bUnresolved true, and an empty name returns
        /// null with bToIgnore true. Any other name is looked up, and stResolution carries it even
        /// when the lookup finds nothing.
        /// </summary>
        private IManagedLibrary LibraryFromDependency(string stDep, out bool bToIgnore, out bool bUnresolved, out string stResolution)
        {
            stDep = LibraryDisplayNameFromDependency(stDep);

            bToIgnore = false;
            bUnresolved = true;
            stResolution = null;

            if (stDep == null)
            {
                return null;
            }

            if (stDep == string.Empty)
            {
                bToIgnore = true;
                return null;
            }

            stResolution = stDep;
            bUnresolved = false;

            // Search library in repositories
            IManagedLibraryRepository notused2;
            return APEnvironment.ManagedLibraryMgr.FindLibrary(stDep, out notused2);
        }

        /// <summary>
        /// Names not starting with '#' are returned unchanged. '#Name#GUID' is resolved by the
        /// resolution created for that GUID, passing target settings unless the GUID is
        /// GUID_VISULIBRARYRESOLVER. A single part after splitting, as in '#Lib#' or '#Lib', uses
        /// the general placeholder resolution. A bare '#' or '##' splits to nothing and yields
        /// null. Both placeholder paths throw when they need target settings and none exist.
        /// </summary>
        private string LibraryDisplayNameFromDependency(string stDep)
        {
            if (stDep.StartsWith("#")) // placeholder
            {
                var splittedDep = stDep.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                if(splittedDep.Length >= 2) // #PlaceholderName#GUID
                {
                    // Throws FormatException when the second part is not a GUID; parts beyond the
                    // second are ignored.
                    Guid guidDep = new Guid(splittedDep[1]);
                    string stDisplayName;
                    
                    if (guidDep != GUID_VISULIBRARYRESOLVER)
                    {
                        if (_targetSettings == null)
                        {
                            throw new Exception(string.Format("Placeholder '{0}' can not be resolved.", stDep));
                        }

                        ILibraryPlaceholderResolution resolution = APEnvironment.TryCreateLibraryPlaceholderResolution(guidDep);
                        // When no resolution is created for the GUID, null is returned and the
                        // caller treats the dependency as unresolved.
                        if (resolution != null)
                        {
                            return resolution.ResolvePlaceholder(_targetSettings, splittedDep[0], null, out stDisplayName);
                        }

                        return null;
                    }

                    ILibraryPlaceholderResolution resolver = APEnvironment.TryCreateLibraryPlaceholderResolution(guidDep);
                    return resolver.ResolvePlaceholder(null, splittedDep[0], null, out stDisplayName);
                }
                if (splittedDep.Length == 1) // #PlaceholderName
                {
                    if (_targetSettings == null)
                    {
                        throw new Exception(string.Format("Placeholder '{0}' can not be resolved.", stDep));
                    }
                    string stDisplayName;
                    return APEnvironment.CreatePlaceholderResolution().ResolvePlaceholder(_targetSettings, splittedDep[0], null, out stDisplayName);
                }
                return null;
            }
            // #PlaceholderNameWithoutClosingHashSign is also returned as is. It is till not an error to use a placeholder and forget the closing hash sign.
            return stDep;
        }
        #endregion

        #region AdditionalMethods

        /// <summary>
        /// Without a placeholder on an IRequiredLib3, or without a hit, the library is looked up as
        /// 'Name, Version (Vendor)'; e.g. LibName 'Util', Version '1.0', Vendor 'V' gives 'Util,
        /// 1.0 (V)'. With a placeholder, the method walks from the IO provider up through its
        /// parents. At each level it consults that device's target settings, first through the
        /// placeholder resolution and then through the
        /// 'library-management\placeholder-libraries\&lt;name&gt;' setting. The first non-empty
        /// name found is looked up and returned, even if that lookup gives null.
        /// </summary>
        private IManagedLibrary ResolveRequiredLib(IIoProvider ioProvider, IRequiredLib lib, IDeviceObject deviceObj)
        {
            var iop = ioProvider;
            var libName = lib.LibName;
            var version = lib.Version;
            var vendor = lib.Vendor;
            string stPlaceholder = string.Empty;

            var requiredLib3 = lib as IRequiredLib3;

            // Get assigned placeholder for library
            if (requiredLib3 != null &&
                string.IsNullOrEmpty(requiredLib3.PlaceHolderLib) == false)
            {
                stPlaceholder = requiredLib3.PlaceHolderLib;
            }

            if (stPlaceholder != string.Empty)
            {
                ILibraryPlaceholderResolution locRes = APEnvironment.CreatePlaceholderResolution();

                while (iop != null)
                {
                    var mo = iop.GetMetaObject();

                    // Falls back to deviceObj when the meta object is not a device, so a non-null
                    // deviceObj is used at every such level.
                    if ((mo != null && mo.Object is IDeviceObject) || deviceObj != null)
                    {
                        var devObj = (mo != null && mo.Object is IDeviceObject) ? (IDeviceObject)mo.Object : deviceObj;
                        IDeviceIdentification devIdnt = null;

                        // IDeviceObject5 supplies the identification without simulation, which is
                        // then used to fetch target settings.
                        if (devObj is IDeviceObject5)
                        {
                            devIdnt = (devObj as IDeviceObject5).DeviceIdentificationNoSimulation;
                        }
                        else
                        {
                            devIdnt = devObj.DeviceIdentification;
                        }
                        // Module identifications are skipped, and the walk continues with the
                        // parent.
                        if ((devIdnt is IModuleIdentification) == false)
                        {
                            ITargetSettings ts = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdnt);
                            if (ts != null)
                            {
                                string stLibrary = null;
                                if (locRes != null)
                                {
                                    string stResolution;
                                    // The display name handed to the resolution has the same
                                    // 'Name, Version (Vendor)' form as the final lookup.
                                    string stDisplayName = string.Format("{0}, {1} ({2})", libName, version, vendor);
                                    stLibrary = locRes.ResolvePlaceholder(ts, stPlaceholder, stDisplayName, out stResolution);
                                }

                                if (string.IsNullOrEmpty(stLibrary))
                                {
                                    string placeholderKey = string.Format("library-management\\placeholder-libraries\\{0}", stPlaceholder);
                                    stLibrary = ts.GetStringValue(placeholderKey, null);
                                }
                                if (string.IsNullOrEmpty(stLibrary) == false)
                                {
                                    IManagedLibraryRepository notused2;
                                    return APEnvironment.ManagedLibraryMgr.FindLibrary(stLibrary, out notused2);
                                }
                            }
                        }
                    }
                    //-> Must use parent of io provider as this is always DeviceObject because of DeviceProxy-part
                    iop = iop.Parent;
                }
            }


            var libId = $"{libName}, {version} ({vendor})";

            IManagedLibraryRepository notused = null;
            var result = APEnvironment.ManagedLibraryMgr.FindLibrary(libId, out notused);


            return result;
        }

        #endregion
    }
}
