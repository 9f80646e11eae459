/*
 * Kinds of package tree items, from the package root through content such as libraries, files,
 * profiles and help, to dependencies, menu commands and installation steps. IItemProvider maps
 * each kind to a serialization name, a standard name and an icon. None comes first, so
 * default(ItemType) is None.
 */
namespace ELREVIA.PackageDesigner
{
    public enum ItemType
    {
        None,
        Package,
        General,
        Component,
        FileTable,
        StringTable,
        PlugIn,
        ProfileChange,
        Library,
        File,
        Folder,
        DeviceDescription,
        Profile,
        LibraryProfile,
        OnlineHelpFile,
        OnlineHelpMerge,
        OnlineHelpStructure,
        PackageReferences,
        ReferencedPackage,
        Dependencies,
        MinimumPluginVersionDependency,
        MaximumPluginVersionDependency,
        MinimumProfileDependency,
        AddMenuCommand,
        AddToolbarCommand,
        AssignShortcut,
        VisualizationStyle,
        VisualizationExtension,
        Link,
        ThirdPartyLicenses,
        ReleaseNotes,
        ReleaseNotesLocalization,
        TargetDirectoryDefinitions,
        TargetDirectoryDefinition,
        ExternalCall,
        Installation,
        Uninstallation,
        EnvironmentVariable,
        Exit
    }
}
