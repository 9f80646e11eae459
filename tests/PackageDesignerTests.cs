using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.HostStandIn;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using Xunit;

// Makes this assembly a plug-in file for the test that reads a plug-in's type GUID.
[assembly: PlugInGuid(ElreVia.Tests.PackageDesignerTests.PlugInGuid)]

namespace ElreVia.Tests
{
    /// <summary>003's view model as the view drives it, with the host's stand-in services and a test dialog service.</summary>
    public class PackageDesignerTests
    {
        public const string PlugInGuid = "5b1e7c2a-93d4-4f0e-a6b8-2c7d91e04f53";

        private readonly Engine _engine = new Engine();
        private readonly MessageStorage _messages = new MessageStorage();
        private readonly TestDialogService _dialogs = new TestDialogService();
        private readonly PackageDesignerViewModel _viewModel;

        public PackageDesignerTests()
        {
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(_engine);
            ComponentModel.Singleton.Register(new MessageService());
            ComponentModel.Singleton.Register(_messages);
            ComponentModel.Singleton.Register(new PackageEngine());
            _viewModel = new PackageDesignerViewModel(new WeakReferenceMessenger(), _dialogs);
        }

        [Fact]
        public async Task NewGivesAPackageWithTheDefaultSectionsInOrder()
        {
            await _viewModel.NewCommand.ExecuteAsync(null);

            Assert.Empty(_dialogs.Errors);
            Assert.NotNull(_viewModel.Package);
            Assert.Equal(
                new[]
                {
                    ItemType.General, ItemType.Component, ItemType.StringTable, ItemType.FileTable,
                    ItemType.PackageReferences, ItemType.ReleaseNotes, ItemType.ThirdPartyLicenses,
                    ItemType.TargetDirectoryDefinitions
                },
                _viewModel.Package.Children.Select(c => c.ItemType).ToArray());
            Assert.True(_viewModel.SaveCommand.CanExecute(null));

            // Each new package gets a fresh GUID as its Id (the user declines saving the first).
            var id = _viewModel.Package.GetChild(ItemType.General).GetPropertyValue("Id");
            Assert.True(System.Guid.TryParse(id, out _));
            _dialogs.Answers.Enqueue(PromptResult.No);
            await _viewModel.NewCommand.ExecuteAsync(null);
            Assert.NotEqual(id, _viewModel.Package.GetChild(ItemType.General).GetPropertyValue("Id"));
        }

        [Fact]
        public async Task CheckRunsAsALengthyOperationAndStoresItsMessages()
        {
            await _viewModel.NewCommand.ExecuteAsync(null);
            await _viewModel.CheckCommand.ExecuteAsync(null);

            var operation = Assert.Single(_engine.LengthyOperations);
            Assert.Equal(new[] { ELREVIA.PackageDesigner.Properties.Resources.CheckingPackage }, operation.Tasks);
            Assert.True(operation.Finished);
            Assert.False(operation.Abortable);
            // A new package lacks its required general properties, so the check reports errors.
            Assert.NotEmpty(_messages.GetMessages(PackageDesignerMessageCategory.Singleton));
            Assert.Empty(_dialogs.Errors);
        }

        [Fact]
        public async Task ResourceStringsReadBack()
        {
            await _viewModel.NewCommand.ExecuteAsync(null);

            Assert.False(string.IsNullOrEmpty(_viewModel.Package.DisplayName));
            Assert.Equal(ELREVIA.PackageDesigner.Properties.Resources.PackageItemName, _viewModel.Package.DisplayName);
            // The host reads 003's resources by type, as a device import does for its notification text.
            var format = _engine.ResourceManager.GetString(typeof(ELREVIA.PackageDesigner.Properties.Resources), "ImportDeviceDescriptionNotification");
            Assert.Contains("{0}", format);
        }

        [Fact]
        public async Task APlugInFileGivesItsTypeGuidToTheProfileChange()
        {
            await _viewModel.NewCommand.ExecuteAsync(null);
            var component = _viewModel.Package.Children.Single(c => c.ItemType == ItemType.Component);
            var plugIn = new ItemProvider(new WeakReferenceMessenger()).CreatePackageDesignerItem(ItemType.PlugIn, component);
            component.AddChild(plugIn);

            Assert.True(plugIn.GetProperty("Path", out FilePropertyValue path));
            path.Source = typeof(PackageDesignerTests).Assembly.Location;

            // The host's prompt takes its default, Yes, and a profile change for the plug-in is added.
            var profileChange = Assert.Single(component.Children.OfType<ProfileChangeItem>());
            Assert.Equal(PlugInGuid, profileChange.GetPropertyValue("PlugIn"));
            Assert.Equal(typeof(PackageDesignerTests).Assembly.GetName().Version.ToString(), profileChange.GetPropertyValue("Version"));
        }
    }
}
