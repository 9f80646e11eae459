/*
 * Represents one localized release-notes file as a child item with a Culture selection and a
 * source Path. When the package is packed, the file is copied into the release-notes folder under
 * a name that follows the release_notes_<culture>.html pattern, which ReleaseNotesItem.Deserialize
 * parses back into a culture. Serialize and Deserialize are empty, so this item leaves nothing in
 * the XML and is rebuilt from the files on disk. The tree node shows the culture, or the neutral
 * label when no culture is set.
 */
using System.Collections.Generic;
using System.Linq;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class ReleaseNoteItem : PackageDesignerItem
{
    public override string DisplayName => Resources.ReleaseNote;

    /// <summary>
    /// Null matches the empty Serialize and Deserialize below: this item has no XML element of its
    /// own.
    /// </summary>
    public override string SerializationName => null;

    public override ItemType ItemType => ItemType.ReleaseNotesLocalization;

    private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService)
    {
        // The choices are the names of all cultures known to .NET, sorted. They include the
        // invariant culture, whose name is empty, so the neutral file can be selected too.
        yield return new SelectionPropertyValue(Resources.CultureString, Resources.Desc_Culture_ReleaseNote, false, false, "Culture", null, GetAvailableCulturesAndNeutral());
        yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_ReleaseNote, true, false, "Path", FileFilters.ReleaseNote, null, dialogService, false);
    }

    private static string[] GetAvailableCulturesAndNeutral()
    {
        return (from c in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures)
            select c.Name into s
            orderby s
            select s).ToArray();
    }

    public ReleaseNoteItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
        : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService), messenger)
    {
        // NodeInfo is computed from Culture, so Culture is the property whose changes are hooked
        // here.
        AddPropertyChanged("Culture", null);
    }

    public override void PackContentToPackage(string baseDir)
    {
        if (this.GetProperty<FilePropertyValue>("Path", out var property))
        {
            // Example: culture "de-DE" gives "release_notes_de-DE.html", and an empty culture
            // gives "release_notes.html".
            string culture = this.GetPropertyValue("Culture");
            string releaseNotesDir = System.IO.Path.Combine(baseDir, Utils.Common.ReleaseNotesFolder);
            string fileName = "release_notes.html";
            if (!string.IsNullOrEmpty(culture))
            {
                fileName = "release_notes_" + culture + ".html";
            }
            string targetFile = System.IO.Path.Combine(releaseNotesDir, fileName);
            // A file that already sits at its packed location, such as one found in the working
            // directory by ReleaseNotesItem.Deserialize, is left in place instead of being copied
            // onto itself. The path comparison ignores case.
            if (!property.Source.Equals(targetFile, System.StringComparison.InvariantCultureIgnoreCase))
            {
                FileUtils.CopyFile(property.Source, targetFile);
            }
        }
    }

    public override string GetTreePath()
    {
        return Utils.Common.ReleaseNotesFolder;
    }

    public override string NodeInfo
    {
        get
        {
            string culture = this.GetPropertyValue("Culture");
            if (!string.IsNullOrEmpty(culture))
            {
                return culture;
            }
            return Resources.Neutral;
        }
    }

    public override void Deserialize(System.Xml.Linq.XElement element)
    {
    }

    public override void Serialize(System.Xml.Linq.XContainer parent)
    {
    }
}
