using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.Views;
using _3S.ElreVia.HostStandIn;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using ELREVIA.PackageDesigner.Properties;
using ELREVIA.PackageDesigner.ViewModels;
using Xunit;

namespace ElreVia.Tests
{
    /// <summary>
    /// An AddMenuCommand item's insertion path, chosen in the tree that InsertionPath2Property.EditInsertionPath builds
    /// from the host's menu (the dialog itself needs WPF: the tests build the tree and apply its result as it does).
    /// </summary>
    public sealed class MenuInsertionPathTests : IDisposable
    {
        private static readonly Guid New = Guid.NewGuid(), Open = Guid.NewGuid(), Clear = Guid.NewGuid(), Undo = Guid.NewGuid();
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public MenuInsertionPathTests()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            var file = new PopupMenuItem("File",
                new CommandMenuItem(New, "New"), new SeparatorMenuItem(), new SeparatorMenuItem(), new CommandMenuItem(Open, "Open"),
                new PopupMenuItem("Recent", new CommandMenuItem(Clear, "Clear")), new CommandMenuItem(Guid.NewGuid(), ""));
            file.LocalizedNames[new CultureInfo("fr")] = "Fichier";
            var frame = new Frame();
            frame.MenuItems.AddRange(new IMenuItemBase[] { file, new SeparatorMenuItem(), new PopupMenuItem("Edit", new CommandMenuItem(Undo, "Undo")) });
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(new Engine { Frame = frame });
        }

        public void Dispose() => CultureInfo.CurrentCulture = _culture;

        [Fact]
        public void SelectedPopupsAndPlacedCommandGiveThePathAndPosition()
        {
            var tree = BuildTree(NewItem());
            // Separators at the top, nameless entries and a second separator in a row are left out. A new item's
            // position (Last) puts the placeholder at the end of the top level, which gives no popup path.
            Assert.Equal(new[] { "File", "Edit", Resources.Placeholder_CommandInsertionPoint }, tree.Items.Select(i => i.DisplayName));
            var file = tree.Items[0];
            Assert.Equal(new[] { "New", "————————", "Open", "Recent" }, file.Items.Select(i => i.ToString()));
            Assert.Empty(tree.GetPopupPath());
            Assert.Equal(InsertionPosition.Last, tree.GetCommandPosition().Where);

            // Selecting Recent puts File on the path; with no placeholder in it there is no position (OK refuses).
            var recent = file.Items[3];
            recent.IsSelected = true;
            Assert.Equal(new[] { "File", "Recent" }, tree.GetPopupPath().Select(p => p.NameProperty.GetCurrentLocalizedValue()));
            Assert.Null(tree.GetCommandPosition());

            Run(recent.Items.Single(), Resources.InsertCommandBelow);
            var position = tree.GetCommandPosition();
            Assert.Equal(InsertionPosition.After, position.Where);
            Assert.Equal(Clear, position.Command.CommandGuid);
            Assert.Equal(new[] { "Clear", Resources.Placeholder_CommandInsertionPoint }, recent.Items.Select(i => i.DisplayName));
            // Host popups take their position from the nearest host entry above them, else below them.
            Assert.Equal(new[] { "Before  Edit", "After " + Open + " " }, tree.GetPopupPath().Select(Describe));
        }

        [Fact]
        public void PathAndPositionSurviveSaveAndOpenAndAreSelectedAgain()
        {
            var item = NewItem();
            var tree = BuildTree(item);
            var recent = tree.Items[0].Items[3];
            recent.IsSelected = true;
            Run(recent.Items.Single(), Resources.InsertCommandAbove);
            Apply(item, tree);
            var stored = item.Property<InsertionPositionProperty>("InsertionPosition");
            Assert.Equal(InsertionPosition.Before, stored.WhereProperty.Data);
            Assert.Equal(Clear, stored.CommandProperty.Data);

            // Saved and opened as PackageItem does: the package's strings first, then the item.
            var package = new XElement("Package");
            Localization(item).Serialize(package);
            item.Serialize(package);
            package = XElement.Parse(package.ToString());
            var reopened = NewItem();
            Localization(reopened).Deserialize(package.Element("Strings"));
            reopened.Deserialize(package.Element("AddMenuCommand"));

            var path = reopened.Property<InsertionPath2Property>("InsertionPath2");
            Assert.Equal(InsertionPosition.Before, path.CommandInsertionPosition.WhereProperty.Data);
            Assert.Equal(Clear, path.CommandInsertionPosition.CommandProperty.Data);
            var again = BuildTree(reopened);
            Assert.Equal(new[] { "File", "Recent" }, again.GetPopupPath().Select(p => p.NameProperty.GetCurrentLocalizedValue()));
            Assert.Equal(new[] { Resources.Placeholder_CommandInsertionPoint, "Clear" }, again.Items[0].Items[3].Items.Select(i => i.DisplayName));
            var position = again.GetCommandPosition();
            Assert.Equal(InsertionPosition.Before, position.Where);
            Assert.Equal(Clear, position.Command.CommandGuid);
            Assert.Equal(new[] { "File", "Edit" }, again.Items.Select(i => i.DisplayName));
        }

        [Fact]
        public void UserPopupsKeepTheirPlaceByTheirAnchors()
        {
            var item = NewItem();
            var tree = BuildTree(item);
            var file = tree.Items[0];
            // New popups beside Recent are placed before or after it, and the latest one is selected.
            Run(file.Items[3], Resources.InsertPopupBelow);
            var below = file.Items[4];
            below.Name.Value = "Below";
            Assert.Equal(InsertionPosition.After, below.Position.Where);
            Run(file.Items[3], Resources.InsertPopupAbove);
            var above = file.Items[3];
            above.Name.Value = "Above";
            Run(above, Resources.AddCommandLast);
            Assert.Equal(new[] { "File", "Above" }, tree.GetPopupPath().Select(p => p.NameProperty.GetCurrentLocalizedValue()));
            Assert.Equal("Before  Recent", Describe(tree.GetPopupPath().Last()));
            Apply(item, tree);

            // Built again from the stored path, the user popup is placed by the named anchor and selected with it.
            var again = BuildTree(item);
            Assert.Equal(new[] { "New", "————————", "Open", "Above", "Recent" }, again.Items[0].Items.Select(i => i.ToString()));
            Assert.True(again.Items[0].Items[3].IsSelected);
            Assert.Equal(InsertionPosition.Last, again.GetCommandPosition().Where);

            // A popup stored before a command GUID is found by that GUID; one whose anchor is gone goes first.
            var path = item.Property<InsertionPath2Property>("InsertionPath2");
            var stored = path.Children.OfType<PopupProperty>().Last().InsertionPositionProperty;
            stored.PopupNameProperty.Value = null;
            stored.CommandProperty.Data = Open;
            Assert.Equal("Above", BuildTree(item).Items[0].Items[2].ToString());
            stored.CommandProperty.Data = Guid.NewGuid();
            Assert.Equal("Above", BuildTree(item).Items[0].Items[0].ToString());
        }

        [Fact]
        public void SelectionIsOnePathAsTheTreeViewSelectsOneNodeAtATime()
        {
            var tree = BuildTree(NewItem());
            var file = tree.Items[0];
            var recent = file.Items[3];
            var clear = recent.Items[0];
            // The tree view selects the new node first, then deselects the old one, which here is its parent.
            recent.IsSelected = true;
            clear.IsSelected = true;
            recent.IsSelected = false;
            Assert.Equal(new[] { file, recent, clear }, new[] { file, recent, clear }.Where(i => i.IsSelected));
            Assert.False(tree.Items[2].IsSelected);

            // Selecting another branch takes the old one off the path; selecting a parent takes its children off.
            tree.Items[1].Items[0].IsSelected = true;
            Assert.False(file.IsSelected || recent.IsSelected || clear.IsSelected);
            Assert.True(tree.Items[1].IsSelected);
            clear.IsSelected = true;
            file.IsSelected = true;
            Assert.False(recent.IsSelected || clear.IsSelected);

            // A placeholder added last in a popup ends the path even when an earlier child was selected.
            recent.IsSelected = true;
            Run(file, Resources.AddCommandLast);
            Assert.False(recent.IsSelected);
            Assert.Equal(InsertionPosition.Last, tree.GetCommandPosition().Where);
            Assert.Equal(new[] { "File" }, tree.GetPopupPath().Select(p => p.NameProperty.GetCurrentLocalizedValue()));
        }

        private static AddMenuCommandItem NewItem()
        {
            var provider = new ItemProvider(new WeakReferenceMessenger());
            var component = provider.CreatePackageDesignerItem(ItemType.Package).GetChild(ItemType.Component);
            return (AddMenuCommandItem)provider.CreatePackageDesignerItem(ItemType.AddMenuCommand, component);
        }

        private static IPackageLocalization Localization(AddMenuCommandItem item) =>
            (IPackageLocalization)typeof(InsertionPath2Property).GetField("_localization", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(item.Property<InsertionPath2Property>("InsertionPath2"));

        /// <summary>The tree as EditInsertionPath builds it.</summary>
        private static PopupConfigViewModel BuildTree(AddMenuCommandItem item)
        {
            var path = item.Property<InsertionPath2Property>("InsertionPath2");
            return new PopupConfigViewModel(Localization(item), path.Children.OfType<PopupProperty>(), path.CommandInsertionPosition);
        }

        /// <summary>The dialog's result stored as EditInsertionPath stores it.</summary>
        private static void Apply(AddMenuCommandItem item, PopupConfigViewModel tree)
        {
            var path = item.Property<InsertionPath2Property>("InsertionPath2");
            var popups = tree.GetPopupPath().ToArray();
            var commandPosition = tree.GetCommandPosition();
            path.Children.Clear();
            path.CommandInsertionPosition = null;
            foreach (var popup in popups) path.Children.Add(popup);
            var insertionPosition = new InsertionPositionProperty(Resources.Desc_InsertionPosition_Menu, Localization(item), false, true);
            insertionPosition.WhereProperty.Data = commandPosition.Where;
            insertionPosition.CommandProperty.Data = commandPosition.Command?.CommandGuid;
            path.CommandInsertionPosition = insertionPosition;
        }

        private static void Run(MenuItemConfigViewModel node, string command) =>
            node.Commands.Single(c => c.Name == command).Command.Execute(null);

        private static string Describe(PopupProperty popup)
        {
            var position = popup.InsertionPositionProperty;
            return $"{position.WhereProperty.Data} {position.CommandProperty.Data} {position.PopupNameProperty.GetCurrentLocalizedValue()}";
        }
    }
}
