/*
 * Represents a third-party license zip. It is stored in the package XML not as its own element but
 * as a generated Component. That Component has a General block with an id, the fixed name
 * "License", an empty description and Selectable false, plus one File item that targets
 * %AP_ROOT%\Licenses. Deserialize reverses this by building a Component item from the element and
 * taking its id and the path of its first File child. The id is allocated from the context on the
 * first save and kept in _id, so later saves reuse it. Check requires the file name to equal
 * "<package name> <version>.zip", using the sibling General item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class ThirdPartyLicenseItem : AbstractPathBasedItem
{
    /// <summary>
    /// The name written into the generated component's General block.
    /// </summary>
    public const string GeneratedComponentName = "License";

    /// <summary>
    /// Both separators are checked, so paths written with either slash are reduced to the bare file
    /// name.
    /// </summary>
    private static readonly char[] s_directorySeparators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

    /// <summary>
    /// Null until it is read by Deserialize or allocated by the first Serialize.
    /// </summary>
    internal int? _id;

    public override string NodeInfo => this.GetPropertyValue("Path");

    public override string SerializationName => "License";

    public override ItemType ItemType => ItemType.ThirdPartyLicenses;

    public override string DisplayName => Resources.PartyLicensesName;

    public override string GetTreePath()
    {
        return SerializationName;
    }

    public ThirdPartyLicenseItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
        : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService), messenger)
    {
    }

    public override void PackContentToPackage(string baseDir)
    {
        // Packing is skipped when no file has been chosen.
        if (this.GetProperty<FilePropertyValue>("Path", out var pathProperty) && !string.IsNullOrEmpty(pathProperty.Source))
        {
            pathProperty.PackContentToPackage(baseDir);
        }
    }

    public override void Serialize(XContainer parent)
    {
        // Without a Path property, no component is written.
        if (!this.GetOptionalProperty<FilePropertyValue>("Path", out var pathProperty))
        {
            return;
        }
        if (!_id.HasValue)
        {
            _id = _context.NewId();
        }
        // Example: if ItemName is "Lib 2.1.zip", the package path is "License" joined with it by
        // the platform separator.
        string packagePath = Path.Combine(SerializationName, pathProperty.ItemName);
        XElement component = parent.AddElement("Component");
        XElement general = component.AddElement("General");
        general.AddElement("Id", _id.Value);
        general.AddElement("Name", GeneratedComponentName);
        general.AddElement("Description");
        general.AddElement("Selectable", false);
        XElement file = component.AddElement("Items").AddElement("File");
        file.AddElement("TargetFolder", "%AP_ROOT%\\Licenses");
        file.AddElement("Path", packagePath);
        file.AddElement("IgnoreArchiveFolder", true);
    }

    public override void Deserialize(XElement element)
    {
        // The Component item only serves to parse the element. It is created under this item's
        // Parent, and this method does not attach it anywhere.
        IPackageDesignerItem component = _itemProvider.CreatePackageDesignerItem(ItemType.Component, Parent);
        component.Deserialize(element);
        // If parsing fails, the id stays unset, so the next save allocates one.
        _id = int.TryParse(component.GetPropertyValue("Id"), out var id) ? id : null;
        // Only the first File child is used; if there is none, Path keeps its current source.
        if (component.Children.OfType<FileItem>().FirstOrDefault() is FileItem fileItem && fileItem.GetProperty<FilePropertyValue>("Path", out var sourcePathProperty))
        {
            // The returned flag is not checked; this relies on the Path property that GetValues
            // always creates.
            this.GetProperty<FilePropertyValue>("Path", out var pathProperty);
            pathProperty.Source = sourcePathProperty.Source;
        }
    }

    public override ICollection<IMessage> Check()
    {
        ICollection<IMessage> messages = base.Check();
        if (this.GetOptionalProperty<FilePropertyValue>("Path", out var pathProperty))
        {
            // Value may hold a full path. Example: "C:\x\Lib 2.1.zip" is reduced to "Lib 2.1.zip".
            string fileName = pathProperty.Value;
            if (fileName != null && fileName.IndexOfAny(s_directorySeparators) >= 0)
            {
                fileName = Path.GetFileName(fileName);
            }
            GeneralItem general = Parent.Children.OfType<GeneralItem>().FirstOrDefault();
            general.GetProperty<LocalizableStringProperty>("Name", out var nameProperty);
            // The neutral text of the selected localization is preferred, with the plain value as
            // the fallback.
            string name = nameProperty.SelectedLocalization?.Neutral ?? nameProperty.Value;
            string version = general.GetPropertyValue("Version");
            string expectedFileName = name + " " + version + ".zip";
            // Example: name "Lib" and version "2.1" expect "Lib 2.1.zip". The comparison is
            // ordinal, so case differences are reported.
            if (!string.Equals(fileName, expectedFileName))
            {
                messages.Add(PackageDesignerMessage.WrongThirdPartyFormat(fileName, expectedFileName));
            }
        }
        return messages;
    }

    private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService)
    {
        yield return new FilePropertyValue(Resources.PathName, Resources.Desc_ThirdPartyLicense, false, false, "Path", FileFilters.ThirdPartyLicenseZip, null, dialogService, true);
    }
}
