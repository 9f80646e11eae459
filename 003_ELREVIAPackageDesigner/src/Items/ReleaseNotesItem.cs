/*
 * Groups the release-note items of a package and accepts only ReleaseNotesLocalization children,
 * at least one of them. Deserialize ignores the XML element it is given. It scans the
 * release-notes folder of the working directory for .html files and turns each matching file name
 * into a child with a culture and a path. Serialize writes nothing, so the folder on disk is what
 * keeps the notes between sessions. Check reports an error for each repeated culture, counting an
 * empty culture as Neutral.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class ReleaseNotesItem : PackageDesignerItem
{
    /// <summary>
    /// The regex takes an optional two- or three-letter language and, after a hyphen, the rest of
    /// the culture name up to the extension. For example, "release_notes_de-DE.html" gives "de"
    /// and "DE", "release_notes_sr-Latn-RS.html" gives "sr" and "Latn-RS", and
    /// "release_notes.html" gives neither.
    /// </summary>
    private static readonly Regex RegexReleaseNotes = new Regex("(release_notes){1}[_]?([A-Za-z]{2,3})?(?:-([A-Za-z0-9-]+))?\\.", RegexOptions.Compiled);

    /// <summary>
    /// Release-note localizations must number one or more; any other child type is not allowed at
    /// all.
    /// </summary>
    public override Cardinality AllowedChildCount(ItemType itemType)
    {
        if (itemType == ItemType.ReleaseNotesLocalization)
        {
            return Cardinality.OneOrMore;
        }
        return Cardinality.Zero;
    }

    public override string DisplayName => Resources.ReleaseNotesName;

    public override string SerializationName => null;

    public override ItemType ItemType => ItemType.ReleaseNotes;

    public ReleaseNotesItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger)
        : base(parent, itemProvider, context, null, messenger)
    {
    }

    public override void Deserialize(XElement element)
    {
        // The element argument is not read; the children come only from the files in this folder.
        string releaseNotesDir = Path.Combine(_context.WorkingDirectory, Utils.Common.ReleaseNotesFolder);
        if (!Directory.Exists(releaseNotesDir))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(releaseNotesDir, "*.html"))
        {
            // Only the file name is matched. The pattern is not anchored, so it can be found
            // anywhere inside the name.
            Match match = RegexReleaseNotes.Match(Path.GetFileName(file));
            if (!match.Success)
            {
                continue;
            }
            // Example: "release_notes_de-DE.html" gives "de" plus "-DE", so the culture is
            // "de-DE". "release_notes.html" leaves both groups empty, so the culture is "", the
            // neutral case.
            string culture = match.Groups[2].Value;
            if (match.Groups[3].Length > 0)
            {
                culture = culture + "-" + match.Groups[3].Value;
            }
            // Each child is created through the item provider with this item as its parent, then
            // filled from the match and attached with AddChild.
            IPackageDesignerItem releaseNote = _itemProvider.CreatePackageDesignerItem(ItemType.ReleaseNotesLocalization, this);
            releaseNote.Property<DesignerProperties.SelectionPropertyValue>("Culture").Value = culture;
            releaseNote.Property<DesignerProperties.FilePropertyValue>("Path").Source = file;
            AddChild(releaseNote);
        }
    }

    public override void Serialize(XContainer parent)
    {
    }

    public override ICollection<IMessage> Check()
    {
        ICollection<IMessage> messages = base.Check();
        List<string> cultures = new List<string>();
        // Children of any other type are skipped by OfType.
        foreach (ReleaseNoteItem item in base.Children.OfType<ReleaseNoteItem>())
        {
            if (item.GetProperty<DesignerProperties.SelectionPropertyValue>("Culture", out var property))
            {
                // Empty cultures map to "Neutral", so two neutral files count as duplicates.
                // Example: cultures "", "de", "" give one error naming Neutral. A third occurrence
                // of the same culture adds another error.
                string culture = (string.IsNullOrEmpty(property.Value) ? "Neutral" : property.Value);
                if (cultures.Contains(culture))
                {
                    messages.Add(new PackageDesignerMessage(string.Format(Resources.Error_ReleaseNote_CultureAlreadyExists0, culture), Severity.Error));
                }
                else
                {
                    cultures.Add(culture);
                }
            }
        }
        return messages;
    }
}
