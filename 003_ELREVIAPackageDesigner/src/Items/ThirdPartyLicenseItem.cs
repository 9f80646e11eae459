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

/// <summary>
/// This is a third-party license .zip. It is written as a generated "License" component that puts
/// the file into %AP_ROOT%\Licenses.
/// </summary>
public sealed class ThirdPartyLicenseItem : AbstractPathBasedItem
{
    public const string GeneratedComponentName = "License";

    private static readonly char[] s_directorySeperators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

    /// <summary>
    /// The component id is kept across loads and saves, so the same license keeps its id.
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
        if (this.GetProperty<FilePropertyValue>("Path", out var result) && !string.IsNullOrEmpty(result.Source))
        {
            result.PackContentToPackage(baseDir);
        }
    }

    public override void Serialize(XContainer parent)
    {
        if (!this.GetOptionalProperty<FilePropertyValue>("Path", out var result))
        {
            return;
        }
        // An id is allocated on the first save only. Saving again reuses it.
        if (!_id.HasValue)
        {
            _id = _context.NewId();
        }
        string text = Path.Combine(SerializationName, result.ItemName);
        XElement xElement = parent.AddElement("Component");
        XElement parent2 = xElement.AddElement("General");
        parent2.AddElement("Id", _id.Value);
        parent2.AddElement("Name", "License");
        parent2.AddElement("Description");
        parent2.AddElement("Selectable", false);
        XElement parent3 = xElement.AddElement("Items").AddElement("File");
        parent3.AddElement("TargetFolder", "%AP_ROOT%\\Licenses");
        parent3.AddElement("Path", text);
        parent3.AddElement("IgnoreArchiveFolder", true);
    }

    public override void Deserialize(XElement element)
    {
        // The element is read as an ordinary Component, and only its id and first file path are
        // taken from it.
        IPackageDesignerItem packageDesignerItem = _itemProvider.CreatePackageDesignerItem(ItemType.Component, Parent);
        packageDesignerItem.Deserialize(element);
        // If parsing fails, the id stays unset, so the next save allocates one.
        _id = int.TryParse(packageDesignerItem.GetPropertyValue("Id"), out var result) ? result : null;
        if (packageDesignerItem.Children.OfType<FileItem>().FirstOrDefault() is FileItem fileItem && fileItem.GetProperty<FilePropertyValue>("Path", out var property))
        {
            this.GetProperty<FilePropertyValue>("Path", out var property2);
            property2.Source = property.Source;
        }
    }

    public override ICollection<IMessage> Check()
    {
        ICollection<IMessage> collection = base.Check();
        if (this.GetOptionalProperty<FilePropertyValue>("Path", out var result))
        {
            string text = result.Value;
            // Only the file name is compared, so "sub\\x 1.0.zip" is checked as "x 1.0.zip".
            if (text != null && text.IndexOfAny(s_directorySeperators) >= 0)
            {
                text = Path.GetFileName(text);
            }
            GeneralItem packageDesignerItem = Parent.Children.OfType<GeneralItem>().FirstOrDefault();
            packageDesignerItem.GetProperty<LocalizableStringProperty>("Name", out var property);
            // The expected name is "<Name> <Version>.zip" taken from the sibling GeneralItem,
            // preferring the neutral localized name. For example, Name "Foo" and Version "1.2"
            // give "Foo 1.2.zip". The comparison is case-sensitive.
            string text2 = property.SelectedLocalization?.Neutral ?? property.Value;
            string propertyValue = packageDesignerItem.GetPropertyValue("Version");
            string value = text2 + " " + propertyValue + ".zip";
            if (!string.Equals(text, value))
            {
                collection.Add(PackageDesignerMessage.WrongThirdPartyFormat(text, value));
            }
        }
        return collection;
    }

    private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService)
    {
        yield return new FilePropertyValue(Resources.PathName, Resources.Desc_ThirdPartyLicense, false, false, "Path", FileFilters.ThirdPartyLicenseZip, null, dialogService, true);
    }
}
