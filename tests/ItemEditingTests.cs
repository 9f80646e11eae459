/*
 * Exercises editing a package's item tree: which types each context menu offers, how added items
 * are placed and selected, moving and copying, how each property kind goes into the manifest and
 * back, and how languages and localized strings and files are kept. Each test builds a package
 * with the ItemTree helpers (Open, Add, Set, SaveAndOpen), changes it as the user would and
 * compares what comes back after a save and reopen. The constructor resets the shared
 * ComponentModel singleton and creates a fresh temporary folder, which Dispose deletes again.
 * Source, Names, Menu and Command turn file names and item types into the paths and context-menu
 * entries the tests need.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.HostStandIn;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using ELREVIA.PackageDesigner.Properties;
using Xunit;
using static ElreVia.Tests.ItemTree;

namespace ElreVia.Tests
{
    /// <summary>Editing 003's item tree: context menus, moving and copying, properties and localization.</summary>
    public sealed class ItemEditingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the GUID in
        /// "N" form (32 hex digits, no hyphens) keeps parallel runs and other test classes apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ItemEditingTests-" + Guid.NewGuid().ToString("N"));

        public ItemEditingTests()
        {
            // The singleton is shared by every test in the process, so it is cleared before
            // registering; otherwise services registered by another test class, such as an Engine
            // with a menu frame, would stay in place.
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(new Engine());
            ComponentModel.Singleton.Register(new MessageService());
            ComponentModel.Singleton.Register(new MessageStorage());
            // The folder must exist before Source and SaveAndOpen write into it.
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Deletes recursively, so the package and "again" subfolders written by SaveAndOpen go
        /// too.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void ContextMenusOfferTheAllowedTypesAndAddTheItemSelectedAndExpanded()
        {
            // With no working directory there is no manifest to read, so this is a new package; it
            // already holds one Component, which GetChild returns.
            var package = Open(null);
            var component = package.GetChild(ItemType.Component);
            var call = component.Add(ItemType.ExternalCall);

            // Names gives the display names in the same order as the menu, so this checks both the
            // set of types and their order.
            Assert.Equal(Names(ItemType.Component), Menu(package));
            Assert.Equal(Names(ItemType.Component, ItemType.PlugIn, ItemType.ProfileChange, ItemType.Library, ItemType.File,
                ItemType.Folder, ItemType.DeviceDescription, ItemType.Profile, ItemType.LibraryProfile, ItemType.OnlineHelpFile,
                ItemType.OnlineHelpMerge, ItemType.OnlineHelpStructure, ItemType.Dependencies, ItemType.AddMenuCommand,
                ItemType.AddToolbarCommand, ItemType.AssignShortcut, ItemType.VisualizationStyle, ItemType.VisualizationExtension,
                ItemType.Link, ItemType.ExternalCall), Menu(component));
            // A new external call's menu offers Installation even though it already has one; the
            // refusal is checked further down through CanExecute.
            Assert.Equal(Names(ItemType.Installation, ItemType.Uninstallation), Menu(call));
            Assert.Equal(Names(ItemType.EnvironmentVariable, ItemType.Exit), Menu(call.GetChild(ItemType.Installation)));
            Assert.Equal(Names(ItemType.TargetDirectoryDefinition), Menu(package.GetChild(ItemType.TargetDirectoryDefinitions)));
            Assert.Equal(Names(ItemType.ReleaseNotesLocalization), Menu(package.GetChild(ItemType.ReleaseNotes)));
            // An empty menu: General takes no children.
            Assert.Empty(Menu(package.GetChild(ItemType.General)));

            // The item added is selected and expanded, and so is every item above it.
            var file = component.Add(ItemType.File);
            // Add returns the one child that is new after the command runs; the flags show that
            // selection expanded the whole chain from package down to file.
            Assert.True(file.IsSelected && file.IsExpanded && component.IsExpanded && package.IsExpanded);

            // An external call starts with its installation, which it allows once: a second one is refused.
            var addInstallation = Command(call, ItemType.Installation);
            // The entry is disabled because the call already has its installation; running it
            // anyway must leave a single installation, as checked below.
            Assert.False(addInstallation.CanExecute(null));
            addInstallation.Execute(null);
            // The refusal also holds when the item is created directly through the provider.
            Assert.Throws<SerializationException>(() => Provider.CreatePackageDesignerItem(ItemType.Installation, call));
            var otherInstallation = component.Add(ItemType.ExternalCall).GetChild(ItemType.Installation);
            // AddChild with an installation that belongs to another call leaves it with that call
            // instead of moving it here.
            call.AddChild(otherInstallation);
            Assert.NotSame(call, otherInstallation.Parent);
            Assert.Single(call.GetChildren(ItemType.Installation));
            call.Add(ItemType.Uninstallation);
            // Once an uninstallation exists, its entry is disabled as well.
            Assert.False(Command(call, ItemType.Uninstallation).CanExecute(null));

            // A mandatory section stays.
            var general = package.GetChild(ItemType.General);
            // RemoveChild is still called after CanRemoveChild says no, to show that it does
            // nothing for a mandatory section.
            Assert.False(package.CanRemoveChild(general));
            package.RemoveChild(general);
            Assert.Same(package, general.Parent);
            Assert.Contains(general, package.Children);

            // Components stay ahead of the other children: a new one goes behind the components.
            var second = package.Add(ItemType.Component);
            // The new component goes behind the existing one and ahead of StringTable, so the
            // order reads General, Component, Component, StringTable.
            Assert.Equal("General Component Component StringTable",
                string.Join(" ", package.Children.Take(4).Select(c => c.ItemType)));
            Assert.Same(second, package.Children[2]);
            // The same holds inside a component: a nested component goes to index 0, ahead of the
            // file added earlier.
            Assert.Same(component.Add(ItemType.Component), component.Children[0]);
            Assert.True(package.CanRemoveChild(second));
            package.RemoveChild(second);
            // Removing an item also clears its Parent.
            Assert.Null(second.Parent);
        }

        [Fact]
        public void MoveToMovesCopiesWithNewIdsAndInsertsBesideTheTarget()
        {
            var package = Open(null);
            var first = (ComponentItem)package.GetChild(ItemType.Component);
            var second = (ComponentItem)package.Add(ItemType.Component);
            var file = (FileItem)first.Add(ItemType.File);
            var other = (FileItem)second.Add(ItemType.File);

            // The target takes the item as its child.
            Assert.True(file.MoveTo(second, false));
            Assert.Same(second, file.Parent);
            Assert.Empty(first.Children);
            Assert.Equal(new[] { other, file }, second.Children);

            // A file takes no children: the item goes in beside the target, before it.
            Assert.True(file.MoveTo(other, false));
            Assert.Equal(new[] { file, other }, second.Children);

            // A copy leaves the source in place; the copy and everything in it get new ids.
            Assert.True(second.MoveTo(first, true));
            var copy = (ComponentItem)first.Children.Single();
            Assert.Equal(new[] { file, other }, second.Children);
            Assert.Equal(2, copy.Children.OfType<FileItem>().Count());
            // Collects the ids of the three components and of the two files in each of second and
            // copy, seven in all; equal counts before and after Distinct mean none repeats.
            var ids = new[] { first, second, copy }.Concat<IItemWithIdProperty>(second.Children.Concat(copy.Children).OfType<FileItem>()).Select(i => i.Id).ToList();
            Assert.Equal(ids.Count, ids.Distinct().Count());

            // An item cannot go into itself or below itself.
            Assert.False(first.MoveTo(copy, false));
            Assert.Same(first, copy.Parent);

            // In a package never saved, a copy and each item inside it keep the file they were copied from.
            var sources = new[] { "f1.txt", "f2.txt" }.Select(n => Path.Combine(_folder, n)).ToArray();
            Set(file, "Path", sources[0]);
            Set(other, "Path", sources[1]);
            // Each file's content is its own path.
            Array.ForEach(sources, s => File.WriteAllText(s, s));
            // Copying file into second gives second three files: file, other and the copy, whose
            // source is sources[0].
            Assert.True(file.MoveTo(second, true));
            Assert.True(second.MoveTo(first, true));
            Assert.Equal(sources[0], second.Children.Last().Property<FilePropertyValue>("Path").Source);
            // first now holds the earlier copy and this new one; Last is the new one, whose three
            // files keep sources[0], sources[1] and sources[0] in order.
            Assert.Equal(new[] { sources[0], sources[1], sources[0] }, first.Children.Last().Children.Select(f => f.Property<FilePropertyValue>("Path").Source));

            // Items read back from a manifest are given no ids of their own; a copy of them still gets new ones.
            Set(package.GetChild(ItemType.General), "Name", "Tool", "Version", "1.0");
            // ToList takes a snapshot, so removing children does not change the sequence being
            // enumerated.
            foreach (var item in package.Children.OfType<ComponentItem>().ToList())
                package.RemoveChild(item);
            // Builds A holding B, which holds C and D, so the copy below has nested items to give
            // ids to.
            var top = package.Add(ItemType.Component);
            var nested = top.Add(ItemType.Component);
            Set(top, "Name", "A");
            Set(nested, "Name", "B");
            Set(nested.Add(ItemType.Component), "Name", "C");
            Set(nested.Add(ItemType.Component), "Name", "D");
            var opened = SaveAndOpen(package, _folder).GetChild(ItemType.Component);
            // opened is A read back; copying its child B into A leaves A with B and the copy, and
            // Check finding nothing shows the copies did not clash.
            Assert.True(opened.Children[0].MoveTo(opened, true));
            Assert.Equal(2, opened.Children.Count);
            Assert.Empty(opened.Parent.Check());
        }

        [Fact]
        public void EachPropertyKindTakesAValueWritesItToTheManifestAndReadsItBack()
        {
            var package = Open(null);
            ((StringTableItem)package.GetChild(ItemType.StringTable)).Entries.Add(new LocalizableString { Id = "Title", Neutral = "Tool" });
            ((FileTableItem)package.GetChild(ItemType.FileTable)).Entries.Add(new LocalizableString { Id = "Readme", Neutral = Source("readme.txt") });
            // "$Title" and "$Readme" point at the string table and file table entries by id; read
            // back, Name resolves to "Tool" and ReadMe to the entry "Readme".
            Set(package.GetChild(ItemType.General), "Name", "$Title", "Version", "1.2", "ReadMe", "$Readme", "Icon", Source("package.ico"));
            var component = package.GetChild(ItemType.Component);
            Set(component, "Name", "$Title", "Selectable", "false", "Icon", Source("component.ico"), "RequiredCompilerVersion", "3.5.18");
            // Only the last entry of the profile selection list is set; the other two keep False,
            // as read back below.
            component.Property<ExpandablePropertyValue>("ProfileSelectionList").Children.Last().Value = "Standard";
            var command = Guid.NewGuid();
            // The GUID goes in braced and upper case ("B" form); the manifest stores it in the
            // default hyphenated form.
            Set(component.Add(ItemType.AssignShortcut), "Command", command.ToString("B").ToUpperInvariant(), "Shortcut", "CtrlS");
            var install = component.Add(ItemType.ExternalCall).GetChild(ItemType.Installation);
            Set(install, "FileName", "setup.exe");
            // The leading space is dropped: the manifest holds "42" and the value reads back as
            // the integer 42.
            Set(install.Add(ItemType.Exit), "Code", " 42");
            var popup = new PopupProperty(null);
            popup.NameProperty.Value = "Tools";
            popup.InsertionPositionProperty.WhereProperty.Value = "First";
            component.Add(ItemType.AddMenuCommand).Property<InsertionPath2Property>("InsertionPath2").Add(popup);
            Set(component.Children.Last(), "Command", command.ToString());

            // The manifest is taken from ToXElement before saving, so its forms are those the
            // package writes, not those read back.
            var manifest = package.ToXElement().Element("Components").Element("Component");
            var opened = SaveAndOpen(package, Path.Combine(_folder, "package"));

            // The manifest's forms: text, attributes, the GUID's own form, the path in the package.
            Assert.Equal("False", (string)manifest.Element("General").Element("Selectable"));
            // The icon's source path is replaced by its place inside the package, under a folder
            // for the first component.
            Assert.Equal("Package/Component_0/component.ico", (string)manifest.Element("General").Element("Icon"));
            Assert.Equal("Standard", (string)manifest.Element("ProfileSelectionList").Attribute("Profile"));
            Assert.Equal(command.ToString(), (string)manifest.Descendants("AssignShortcut").Single().Element("Command"));
            Assert.Equal("42", (string)manifest.Descendants("Code").Single());

            // Each value read back, in its own type.
            var general = opened.GetChild(ItemType.General);
            Assert.Equal(new Version(1, 2), general.Property<VersionProperty>("Version").Data);
            Assert.Equal("Tool", general.Property<LocalizableStringProperty>("Name").SelectedLocalization?.Neutral);
            Assert.Equal("Readme", general.Property<LocalizableFileProperty>("ReadMe").SelectedLocalization?.Id);
            component = opened.GetChild(ItemType.Component);
            Assert.False(component.Property<BooleanPropertyValue>("Selectable").Data);
            Assert.Equal(new Version(3, 5, 18), component.Property<VersionProperty>("RequiredCompilerVersion").Data);
            Assert.Equal(new[] { "False", "False", "Standard" }, component.Property<ExpandablePropertyValue>("ProfileSelectionList").Children.Select(p => p.Value));
            // After reopening, each icon's Source must name a file that exists, the one packed and
            // extracted again, not the original.
            foreach (var icon in new[] { general, component }.Select(i => i.Property<FilePropertyValue>("Icon")))
                Assert.True(File.Exists(icon.Source), icon.Source);
            Assert.Equal(command, component.GetChild(ItemType.AssignShortcut).Property<GuidProperty>("Command").Data);
            Assert.Equal("CtrlS", component.GetChild(ItemType.AssignShortcut).GetPropertyValue("Shortcut"));
            Assert.Equal(42, component.GetChild(ItemType.ExternalCall).GetChild(ItemType.Installation).GetChild(ItemType.Exit).Property<IntegerProperty>("Code").Data);
            var path = component.GetChild(ItemType.AddMenuCommand).Property<InsertionPath2Property>("InsertionPath2");
            Assert.Equal("Tools", path.DisplayPath);
            // The popup's name gives the display path "Tools", and its First position survives the
            // round trip as the enum value.
            Assert.Equal(InsertionPosition.First, path.Children.OfType<PopupProperty>().Single().InsertionPositionProperty.WhereProperty.Data);
        }

        [Fact]
        public void LanguagesAreAddedAndRemovedOnTheStringTableWithTheCultureCheck()
        {
            // The string table as ItemProvider builds it, with the test's dialogs in place of the WPF ones.
            var dialogs = new TestDialogService();
            var localization = new PackageLocalization(Provider);
            var table = new StringTableItem(null, Provider, Provider, localization, dialogs, new WeakReferenceMessenger());
            table.Entries.Add(new LocalizableString { Id = "Title", Neutral = "Tool" });
            // Each code is queued and then run through the add command: " de-DE " is trimmed,
            // "DE-de" names the same culture again and adds nothing, "German" is not a culture and
            // gives the one error, and es-419 and fr are added.
            foreach (var code in new[] { " de-DE ", "DE-de", "German", "es-419", "fr" })
            {
                dialogs.Inputs.Enqueue(code);
                table.AddLanguageCommand.Execute(null);
            }
            // An entry added after the languages still receives a localized slot for each of them.
            table.Entries.Add(new LocalizableString { Id = "Vendor", Neutral = "Tools Inc." });

            Assert.Equal(new[] { "de-DE", "es-419", "fr" }, localization.Languages);
            Assert.Equal(new[] { string.Format(Resources.Error_InvalidCulture_0, "German") }, dialogs.Errors);
            // The keys are sorted before comparing, so only the set of cultures has to match the
            // table's languages.
            Assert.All(table.Entries, e => Assert.Equal(localization.Languages, e.Localized.Keys.OrderBy(k => k)));
            // The remove command reads the culture from the same input queue, and removing it
            // takes that culture's slot out of every entry.
            dialogs.Inputs.Enqueue("es-419");
            table.RemoveLanguageCommand.Execute(null);
            Assert.Equal(new[] { "de-DE", "fr" }, localization.Languages);
            Assert.All(table.Entries, e => Assert.Equal(localization.Languages, e.Localized.Keys.OrderBy(k => k)));
        }

        [Fact]
        public void LocalizedStringsAndFilesAreWrittenToTheStringsElementPackedAndReadBack()
        {
            var package = Open(null);
            Set(package.GetChild(ItemType.General), "Name", "Tool", "Version", "1.0");
            Set(package.GetChild(ItemType.Component), "Name", "Main");
            var strings = (StringTableItem)package.GetChild(ItemType.StringTable);
            // The package has only "de", so the entry's "fr" value is dropped when saved, as the
            // expected XML shows.
            strings.Languages.Add("de");
            strings.Entries.Add(new LocalizableString { Id = "Title", Neutral = "Tool", Localized = { ["de"] = "Werkzeug", ["fr"] = "Outil" } });
            ((FileTableItem)package.GetChild(ItemType.FileTable)).Entries.Add(
                new LocalizableString { Id = "Readme", Neutral = Source("readme.txt"), Localized = { ["de"] = Source("liesmich.txt") } });

            var opened = SaveAndOpen(package, Path.Combine(_folder, "package"));

            // Only the package's languages are written; a file is stored under its id and culture in the package.
            var manifest = XDocument.Load(Path.Combine(_folder, "package", "package.manifest")).Root.Element("Strings");
            Assert.Equal(
                "<String Id=\"Title\"><Neutral>Tool</Neutral><Localized Culture=\"de\">Werkzeug</Localized></String>" +
                "<String Id=\"Readme\"><Neutral>LocalizedFiles/Readme/neutral/readme.txt</Neutral>" +
                "<Localized Culture=\"de\">LocalizedFiles/Readme/de/liesmich.txt</Localized></String>",
                string.Concat(manifest.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting))));
            // Read back, an entry whose neutral value is a packed file is a file again; saved again, it is packed again.
            var again = SaveAndOpen(opened, Path.Combine(_folder, "again"));
            foreach (var reopened in new[] { opened, again })
            {
                var file = ((FileTableItem)reopened.GetChild(ItemType.FileTable)).Entries.Single();
                Assert.Equal("Readme", file.Id);
                // Source wrote each file's own name as its content, so reading the file under
                // ExtractionPath shows which file the entry resolves to.
                Assert.Equal("liesmich.txt", File.ReadAllText(Path.Combine(reopened.ExtractionPath, file.Localized["de"])));
                Assert.Equal("readme.txt", File.ReadAllText(Path.Combine(reopened.ExtractionPath, file.Neutral)));
                var table = (StringTableItem)reopened.GetChild(ItemType.StringTable);
                Assert.Equal(new[] { "de" }, table.Languages);
                Assert.Equal("Werkzeug", table.Entries.Single().Localized["de"]);
            }
        }

        /// <summary>
        /// The content is the name itself, which lets later checks tell the files apart after
        /// packing.
        /// </summary>
        private string Source(string name)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Uses the shared Provider's standard names, the same text the context-menu entries carry.
        /// </summary>
        private static string[] Names(params ItemType[] types) => types.Select(Provider.GetStandardName).ToArray();

        /// <summary>
        /// Lists the item's context-menu entries by name, in menu order.
        /// </summary>
        private static string[] Menu(IPackageDesignerItem item) => item.ContextMenuItems.Select(c => c.Name).ToArray();

        /// <summary>
        /// Single throws if the type has no entry or more than one, so a missing menu entry fails
        /// the test here.
        /// </summary>
        private static System.Windows.Input.ICommand Command(IPackageDesignerItem item, ItemType type) =>
            item.ContextMenuItems.Single(c => c.Name == Names(type)[0]).Command;
    }
}
