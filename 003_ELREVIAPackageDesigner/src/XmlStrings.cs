/*
 * Defines string constants for XML attribute and element names, so code that handles these
 * documents can use one spelling instead of scattered literals. Both classes are internal and
 * static and hold only const fields, so the compiler copies each value into every caller in this
 * assembly. Id and Culture appear in both classes with the same text, because one name can serve
 * as an attribute or as an element.
 */
namespace ELREVIA.PackageDesigner
{
    #region XmlAttributes

    /// <summary>
    /// Contains the names of all xml attributes which are stored by the Package Designer in PackageDesc.Xml and .manifest files.
    /// </summary>
    internal static class XmlAttributes
    {
        /// <summary>
        /// XML compares names by exact, case-sensitive text, so changing any value here stops it
        /// from matching documents already written with the old spelling.
        /// </summary>
        internal const string ActiveProfileOnly = "ActiveProfileOnly";
        internal const string Culture = "Culture";
        internal const string Hide = "Hide";
        /// <summary>
        /// This has the same text as XmlTags.Id. Keeping two constants lets the attribute spelling
        /// and the element spelling change independently.
        /// </summary>
        internal const string Id = "Id";
    }

    #endregion

    #region XmlTags

    /// <summary>
    /// Contains the names of all xml tags which are stored by the Package Designer in PackageDesc.Xml and .manifest files.
    /// </summary>
    internal static class XmlTags
    {
        /// <summary>
        /// Most values here equal their field names. The dependency entries further down are the
        /// exceptions, so look at the value, not the field name, when matching documents.
        /// </summary>
        internal const string AddMenuCommand = "AddMenuCommand";
        internal const string AddToolbarCommand = "AddToolbarCommand";
        internal const string AssignShortcut = "AssignShortcut";
        internal const string Annotation = "Annotation";
        internal const string BeginGroup = "BeginGroup";
        internal const string Build = "Build";
        internal const string ChildComponents = "ChildComponents";
        internal const string Command = "Command";
        internal const string Component = "Component";
        internal const string Components = "Components";
        internal const string Copyright = "Copyright";
        internal const string CreateStartMenuLink = "CreateStartMenuLink";
        internal const string CreateDesktopLink = "CreateDesktopLink";
        internal const string Description = "Description";
        internal const string DeviceDescription = "DeviceDescription";
        internal const string Exact = "Exact";
        internal const string File = "File";
        internal const string Folder = "Folder";
        internal const string FromVersion = "FromVersion";
        internal const string General = "General";
        /// <summary>
        /// The value is upper-case HTML. Because XML names are case-sensitive, an element spelled
        /// Html would not match it.
        /// </summary>
        internal const string HTML = "HTML";
        internal const string Icon = "Icon";
        internal const string Id = "Id";
        /// <summary>
        /// Id2 and InsertionPath2 are separate names from Id and InsertionPath, and documents must
        /// use the digit-suffixed spelling exactly.
        /// </summary>
        internal const string Id2 = "Id2";
        internal const string IgnoreArchiveFolder = "IgnoreArchiveFolder";
        internal const string InsertionPath = "InsertionPath";
        internal const string InsertionPath2 = "InsertionPath2";
        internal const string InsertionPosition = "InsertionPosition";
        internal const string Items = "Items";
        internal const string Library = "Library";
        internal const string LibraryProfile = "LibraryProfile";
        internal const string LicenseAgreement = "LicenseAgreement";
        internal const string Localized = "Localized";
        internal const string Name = "Name";
        internal const string Neutral = "Neutral";
        internal const string Newest = "Newest";
        internal const string NewestBefore = "NewestBefore";
        internal const string NewestBetween = "NewestBetween";
        internal const string Option = "Option";
        internal const string Overwrite = "Overwrite";
        internal const string Package = "Package";
        internal const string PackageReferences = "PackageReferences";
        internal const string Path = "Path";
        internal const string PlugIn = "PlugIn";
        internal const string Popup = "Popup";
        internal const string PopupName = "PopupName";
        internal const string Profile = "Profile";
        internal const string ProfileChange = "ProfileChange";
        internal const string ProfileSelectionList = "ProfileSelectionList";
        internal const string ReadMe = "ReadMe";
        internal const string ReferencedPackage = "ReferencedPackage";
        internal const string ReferencedPackageId = "ReferencedPackageId";
        internal const string ReferencedPackageVersionConstraint = "ReferencedPackageVersionConstraint";
        internal const string ReferenceOptional = "ReferenceOptional";
        internal const string RequiredComponents = "RequiredComponents";
        internal const string RequiredInstallerVersion = "RequiredInstallerVersion";
        internal const string RequiredCompilerVersion = "RequiredCompilerVersion";
        internal const string Selectable = "Selectable";
        internal const string SelectedByDefault = "SelectedByDefault";
        internal const string Shortcut = "Shortcut";
        /// <summary>
        /// String and Strings differ by one letter but are distinct tags, as are Component and
        /// Components. Picking the wrong constant selects the other element.
        /// </summary>
        internal const string String = "String";
        internal const string Strings = "Strings";
        internal const string TargetFolder = "TargetFolder";
        internal const string ToVersion = "ToVersion";
        internal const string Vendor = "Vendor";
        internal const string Version = "Version";
        internal const string Where = "Where";

        internal const string Dependencies = "Dependencies";
        /// <summary>
        /// The value drops the field's Dependency suffix, so documents contain
        /// MinimumPlugInVersion, not MinimumPlugInVersionDependency. The same holds for
        /// MaximumPlugInVersion.
        /// </summary>
        internal const string MinimumPlugInVersionDependency = "MinimumPlugInVersion";
        internal const string MaximumPlugInVersionDependency = "MaximumPlugInVersion";
        /// <summary>
        /// This also drops the suffix: the stored name is MinimumProfile.
        /// </summary>
        internal const string MinimumProfileDependency = "MinimumProfile";

        internal const string OnlineHelpFile = "OnlineHelpFile";
        /// <summary>
        /// This has the same text as XmlAttributes.Culture, but here it names an element.
        /// </summary>
        internal const string Culture = "Culture";
        internal const string OnlineHelpMerge = "OnlineHelpMerge";
        internal const string OnlineHelpStructure = "OnlineHelpStructure";
        internal const string VisualizationStyle = "VisualizationStyle";
        internal const string VisualizationExtension = "VisualizationExtension";

        /// <summary>
        /// Repository and Company each stand alone. Their values equal their field names.
        /// </summary>
        internal const string Repository = "Repository";

        internal const string Company = "Company";

        //for HTML Visualization
        internal const string Html5Control = "Html5Control";

        /// <summary>
        /// Link keeps its bare name with no prefix, like every other value here.
        /// </summary>
        internal const string Link = "Link";

        internal const string TargetExecutable = "TargetExecutable";
        internal const string Arguments = "Arguments";
        internal const string DisplayName = "DisplayName";

        /// <summary>
        /// TargetDirectoryDefinitions and TargetDirectoryDefinition are separate plural and
        /// singular tags. A one-letter slip picks the other element.
        /// </summary>
        internal const string TargetDirectoryDefinitions = "TargetDirectoryDefinitions";
        internal const string TargetDirectoryDefinition = "TargetDirectoryDefinition";
        internal const string PromptUser = "PromptUser";
        internal const string DefaultValue = "DefaultValue";
        /// <summary>
        /// Installation and Uninstallation are two separate element names listed with ExternalCall.
        /// </summary>
        internal const string ExternalCall = "ExternalCall";
        internal const string Installation = "Installation";
        internal const string Uninstallation = "Uninstallation";
        internal const string FileName = "FileName";
        internal const string CreateNoWindow = "CreateNoWindow";
        internal const string EnvironmentVariable = "EnvironmentVariable";
        internal const string Exit = "Exit";
        internal const string Value = "Value";
        /// <summary>
        /// Generic names such as Value, Code and Message may appear under more than one parent. A
        /// lookup by name alone can match more elements than intended unless it is limited to its
        /// parent element.
        /// </summary>
        internal const string Code = "Code";
        internal const string IsError = "IsError";
        internal const string Message = "Message";
        /// <summary>
        /// Because AbortOnError and IsError sit in XmlTags, they name elements rather than
        /// attributes.
        /// </summary>
        internal const string AbortOnError = "AbortOnError";
    }

    #endregion
}
