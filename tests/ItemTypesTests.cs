using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.HostStandIn;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using Xunit;
using static ElreVia.Tests.ItemTree;

namespace ElreVia.Tests
{
    /// <summary>Every plain item type added through its parent's context menu, filled in, saved and opened again.</summary>
    public sealed class ItemTypesTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ItemTypesTests-" + Guid.NewGuid().ToString("N"));

        public ItemTypesTests()
        {
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(new Engine());
            ComponentModel.Singleton.Register(new MessageService());
            ComponentModel.Singleton.Register(new MessageStorage());
            Directory.CreateDirectory(Path.Combine(_folder, "src", "data"));
            File.WriteAllText(Path.Combine(_folder, "src", "data", "table.csv"), "1;2");
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void EveryPlainItemTypeIsSavedAndOpenedAgainEqual()
        {
            var package = Open(null);
            var strings = (StringTableItem)package.GetChild(ItemType.StringTable);
            strings.Languages.Add("de");
            strings.Entries.Add(new LocalizableString { Id = "Title", Neutral = "Tool", Localized = { ["de"] = "Werkzeug" } });
            Set(package.GetChild(ItemType.General), "Name", "$Title", "Version", "1.0.0.0", "64BitCompatible", "True");
            var main = package.GetChild(ItemType.Component);
            Set(main, "Name", "Main");
            Set(main.Add(ItemType.Component), "Name", "Sub");

            var call = main.Add(ItemType.ExternalCall);
            var install = call.GetChild(ItemType.Installation);
            Set(install, "FileName", "setup.exe", "Arguments", "/quiet");
            Set(install.Add(ItemType.EnvironmentVariable), "Name", "TOOL_HOME", "Value", "%AP_ROOT%");
            Set(install.Add(ItemType.Exit), "Code", "3", "Message", "Busy", "AbortOnError", "True");
            Set(call.Add(ItemType.Uninstallation), "FileName", "remove.exe");
            Set(main.Add(ItemType.Link), "TargetExecutable", "tool.exe", "CreateDesktopLink", "True");
            Set(main.Add(ItemType.ProfileChange), "PlugIn", Guid.NewGuid().ToString(), "Version", "1.2.3.4");
            Set(main.Add(ItemType.File), "TargetFolder", "%AP_ROOT%", "Path", Source("a.txt"));
            Set(main.Add(ItemType.Folder), "TargetFolder", "%AP_ROOT%", "Path", Path.Combine(_folder, "src", "data"));
            var library = main.Add(ItemType.Library);
            // A source library is taken only if the user says Yes; the prompt's default, No, leaves the path empty.
            Set(library, "Path", Source("util.library"));
            Assert.Null(library.GetPropertyValue("Path"));
            Set(library, "Path", Source("util.compiled-library"));
            Set(main.Add(ItemType.Profile), "Path", Source("tool.profile.xml"), "CreateStartMenuLink", "True");
            Set(main.Add(ItemType.LibraryProfile), "Path", Source("tool.libraryprofile"));
            Set(main.Add(ItemType.OnlineHelpFile), "Culture", "de", "Path", Source("help.chm"));
            Set(main.Add(ItemType.OnlineHelpMerge), "Path", Source("help.merge"));
            Set(main.Add(ItemType.OnlineHelpStructure), "Path", Source("help.xml"));
            Set(main.Add(ItemType.VisualizationStyle), "Path", Source("style.xml"));
            Set(main.Add(ItemType.AddToolbarCommand), "Command", Guid.NewGuid().ToString(), "InsertionPath", "$Title");
            Set(main.Add(ItemType.AssignShortcut), "Command", Guid.NewGuid().ToString(), "Shortcut", "CtrlT");
            Set(package.GetChild(ItemType.TargetDirectoryDefinitions).Add(ItemType.TargetDirectoryDefinition),
                "Id", "1", "Name", "$Title", "DefaultValue", "%AP_ROOT%\\Tool");
            var notes = package.GetChild(ItemType.ReleaseNotes);
            Set(notes.Add(ItemType.ReleaseNotesLocalization), "Path", Source("notes.html"));
            Set(notes.Add(ItemType.ReleaseNotesLocalization), "Culture", "de", "Path", Source("notes-de.html"));
            Set(notes.Add(ItemType.ReleaseNotesLocalization), "Culture", "sr-Latn-RS", "Path", Source("notes-sr.html"));
            Set(package.GetChild(ItemType.ThirdPartyLicenses), "Path", Source("Tool 1.0.0.0.zip"));

            // Saving refuses a package with check messages, so the filled-in package must check clean.
            Assert.Empty(package.Check());
            var reopened = SaveAndOpen(package, Path.Combine(_folder, "package"));

            Assert.Equal(package.ToXElement().ToString(), reopened.ToXElement().ToString());
            Assert.Equal(Types(package), Types(reopened));
            // Each path item's content was packed where the manifest points, so the opened package checks clean too.
            Assert.Empty(reopened.Check());
            // Neither the 64-bit flag nor the release notes are in the manifest: they come back from the packed files.
            Assert.Equal("True", reopened.GetChild(ItemType.General).GetPropertyValue("64BitCompatible"));
            Assert.Equal(new[] { "", "de", "sr-Latn-RS" }, reopened.GetChild(ItemType.ReleaseNotes).Children.Select(n => n.GetPropertyValue("Culture")).OrderBy(c => c));
            Assert.Equal("notes-de.html", File.ReadAllText(Path.Combine(_folder, "package", "Release Notes", "release_notes_de.html")));
        }

        private string Source(string name)
        {
            var path = Path.Combine(_folder, "src", name);
            File.WriteAllText(path, name);
            return path;
        }
    }

    /// <summary>The user's steps on 003's item tree: open, add through the context menu, fill in, save.</summary>
    internal static class ItemTree
    {
        /// <summary>A provider of 003's own, for the names of the context-menu entries and for items made without the menu.</summary>
        public static readonly ItemProvider Provider = new ItemProvider(new WeakReferenceMessenger());

        /// <summary>A package as the view model's New or Open makes it: from the manifest in the working directory, if any.</summary>
        public static PackageItem Open(string workingDirectory)
        {
            var provider = new ItemProvider(new WeakReferenceMessenger()) { WorkingDirectory = workingDirectory };
            var package = (PackageItem)provider.CreatePackageDesignerItem(ItemType.Package);
            package.IsActive = true;
            package.DeserializeFromWorkingDirectory();
            return package;
        }

        /// <summary>What Save writes into its build folder (manifest and packed content), opened again from there.</summary>
        public static PackageItem SaveAndOpen(PackageItem package, string folder)
        {
            Directory.CreateDirectory(folder);
            var manifest = new XDocument();
            package.Serialize(manifest);
            manifest.Save(Path.Combine(folder, "package.manifest"));
            package.PackContentToPackage(folder);
            return Open(folder);
        }

        /// <summary>Runs the parent's context-menu entry for the type and returns the item it added.</summary>
        public static IPackageDesignerItem Add(this IPackageDesignerItem parent, ItemType type)
        {
            var before = parent.Children.ToList();
            parent.ContextMenuItems.Single(c => c.Name == Provider.GetStandardName(type)).Command.Execute(null);
            return parent.Children.Except(before).Single();
        }

        /// <summary>Sets properties by serialization name, as the property editor does; a path property gets its source.</summary>
        public static void Set(IPackageDesignerItem item, params string[] namesAndValues)
        {
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                var property = item.Property<IPropertyValue>(namesAndValues[i]);
                if (property is PathBasedPropertyValue path)
                    path.Source = namesAndValues[i + 1];
                else
                    property.Value = namesAndValues[i + 1];
            }
        }

        /// <summary>Every item of the tree with its tree info, sorted.</summary>
        public static string[] Types(IPackageDesignerItem package) =>
            new[] { package }.Traverse(i => i.Children).Select(i => i.ItemType + " " + i.NodeInfo).OrderBy(s => s).ToArray();
    }
}
