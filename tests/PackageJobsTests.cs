/*
 * Tests that drive the package designer's view model through its commands, with a scripted dialog
 * service standing in for the user. The constructor rebuilds the process-wide component registry
 * with a fresh engine, message service, message storage and package engine, so the view model runs
 * against those. It also creates a private temp folder holding a.txt and docs/b.txt. Each test
 * queues prompt answers and sets dialog results before calling a command, then inspects the
 * package tree, the written zip, the errors and prompts shown, the stored messages or the recorded
 * signings. Dispose deletes any extraction folder of the open package and then the temp folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Core.Views;
using _3S.ElreVia.HostStandIn;
using _3S.ElreVia.PackageManagement;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using Xunit;
using static ElreVia.Tests.ItemTree;
using Resources = ELREVIA.PackageDesigner.Properties.Resources;

namespace ElreVia.Tests
{
    /// <summary>003's package jobs as the view calls them: the designer command, New, Open, Save (As), Check, Close, Signing.</summary>
    public class PackageJobsTests : IDisposable
    {
        /// <summary>
        /// The engine whose Frame and LengthyOperations the tests read after a command has run.
        /// </summary>
        private readonly Engine _engine = new Engine();
        private readonly MessageStorage _messages = new MessageStorage();
        /// <summary>
        /// The package engine registered for signing; its Signings list shows which saves were
        /// actually signed.
        /// </summary>
        private readonly PackageEngine _packageEngine = new PackageEngine();
        /// <summary>
        /// Every dialog the view model opens goes here, so answers must be queued before the
        /// command that needs them.
        /// </summary>
        private readonly TestDialogService _dialogs = new TestDialogService();
        private readonly PackageDesignerViewModel _viewModel;
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance writes into
        /// its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "PackageJobsTests-" + Guid.NewGuid().ToString("N"));

        public PackageJobsTests()
        {
            // The registry is shared by every test, so it is cleared first, and registrations such
            // as TestViewFactory or FailingPackageEngine from an earlier instance do not carry
            // over.
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(_engine);
            ComponentModel.Singleton.Register(new MessageService());
            ComponentModel.Singleton.Register(_messages);
            ComponentModel.Singleton.Register(_packageEngine);
            // The view model is created only after the registrations. It gets its own messenger,
            // so messages sent by other instances do not reach it.
            _viewModel = new PackageDesignerViewModel(new WeakReferenceMessenger(), _dialogs);
            Directory.CreateDirectory(_folder);
            // The contents "A" and "B" are checked again after a save and reopen, to prove the
            // right bytes went into the archive and came back out.
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "A");
            Directory.CreateDirectory(Path.Combine(_folder, "docs"));
            File.WriteAllText(Path.Combine(_folder, "docs", "b.txt"), "B");
        }

        public void Dispose()
        {
            // Package is null after a successful Close. An opened package is extracted into a temp
            // folder outside _folder, which would otherwise be left behind.
            var workingFolder = _viewModel.Package?.ExtractionPath;
            if (workingFolder != null && Directory.Exists(workingFolder))
            {
                Directory.Delete(workingFolder, true);
            }
            // The recursive delete also removes the packages and certificate files the tests wrote
            // here.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void BatchCommandOpensTheDesignerViewInTheFrameOnlyWithoutArguments()
        {
            var command = new PackageDesignerCommand();
            // The command is reached in batch mode by these two words.
            Assert.Equal(new[] { "tools", "packagedesigner" }, command.BatchCommand);

            // Batch mode has no frame.
            Assert.Throws<BatchInteractiveException>(() => command.ExecuteBatch(new string[0]));
            // An extra argument is rejected even with no frame, and again below once a frame
            // exists, so the argument count is checked independently of the frame.
            Assert.Throws<BatchTooManyArgumentsException>(() => command.ExecuteBatch(new[] { "extra" }));

            var frame = new Frame();
            // With a frame set and the factory type registered, the command has somewhere to
            // create and show the designer view.
            _engine.Frame = frame;
            ComponentModel.Singleton.RegisterType(typeof(TestViewFactory));
            Assert.Throws<BatchTooManyArgumentsException>(() => command.ExecuteBatch(new[] { "extra" }));
            // The rejected call must not have opened a view.
            Assert.Empty(frame.Views);

            command.ExecuteBatch(new string[0]);
            // Exactly one view was added, made by TestViewFactory.Create, and it became the active
            // one.
            var view = Assert.IsType<TestView>(Assert.Single(frame.Views));
            Assert.Same(view, frame.ActiveView);
        }

        [Fact]
        public async Task NewGivesAPackageWithTheDefaultSectionsInOrder()
        {
            // No package is open yet, so New asks nothing and needs no queued answer.
            await _viewModel.NewCommand.ExecuteAsync(null);

            Assert.Empty(_dialogs.Errors);
            // All eight default sections must appear, in exactly this order.
            Assert.Equal(
                new[]
                {
                    ItemType.General, ItemType.Component, ItemType.StringTable, ItemType.FileTable,
                    ItemType.PackageReferences, ItemType.ReleaseNotes, ItemType.ThirdPartyLicenses,
                    ItemType.TargetDirectoryDefinitions
                },
                _viewModel.Package.Children.Select(c => c.ItemType).ToArray());
            // A brand-new package can be saved before it has ever been written.
            Assert.True(_viewModel.SaveCommand.CanExecute(null));

            // Each new package gets a fresh GUID as its Id (the user declines saving the first).
            var id = _viewModel.Package.GetChild(ItemType.General).GetPropertyValue("Id");
            // The Id must parse as a GUID.
            Assert.True(Guid.TryParse(id, out _));
            // A second New with a package open asks whether to save it; answering No discards it.
            _dialogs.Answers.Enqueue(PromptResult.No);
            await _viewModel.NewCommand.ExecuteAsync(null);
            Assert.NotEqual(id, _viewModel.Package.GetChild(ItemType.General).GetPropertyValue("Id"));
        }

        [Fact]
        public async Task SaveAsWritesManifestAndContentAndSaveWithErrorsWritesNothing()
        {
            var package = await NewPackage();
            var file = Path.Combine(_folder, "demo.package");
            // Save As takes its target from the save dialog, which returns this path.
            _dialogs.SaveAsFile = file;

            await _viewModel.SaveAsCommand.ExecuteAsync(null);

            Assert.Empty(_dialogs.Errors);
            using (var zip = ZipFile.OpenRead(file))
            {
                // Entries are sorted ordinally. The file item's content goes under File_0 and the
                // folder item's under Folder_0, keeping the subfolder name docs, with the manifest
                // at the archive root: three entries in all.
                Assert.Equal(
                    new[] { "Package/Component_0/File_0/a.txt", "Package/Component_0/Folder_0/docs/b.txt", "package.manifest" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
                // The manifest in the archive must equal the in-memory tree serialized the same
                // way.
                Assert.True(XNode.DeepEquals(Serialize(package), XDocument.Load(zip.GetEntry("package.manifest").Open())));
                Assert.Equal("B", new StreamReader(zip.GetEntry("Package/Component_0/Folder_0/docs/b.txt").Open()).ReadToEnd());
            }

            // The file is deleted so that the failed save below can be shown by its absence.
            File.Delete(file);
            package.GetChild(ItemType.General).Property<IPropertyValue>("Name").Value = "";
            // Save checks the package first, and the emptied Name makes that check fail.
            await _viewModel.SaveCommand.ExecuteAsync(null);

            // A single error dialog carries the check heading plus the required-property message
            // for the general item's Name.
            var error = Assert.Single(_dialogs.Errors);
            Assert.StartsWith(Resources.ErrorsFoundDuringCheck, error);
            Assert.Contains(string.Format(Resources.Required0PropertyEmpty1, Resources.Name, Resources.GeneralItemName), error);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public async Task OpenReadsTheSavedPackageIntoAnEqualTreeAndAFailedOpenCloses()
        {
            var package = await NewPackage();
            // A real file is needed as the third-party license source, because saving stores its
            // content.
            var license = Path.Combine(_folder, "Demo 1.2.3.4.zip");
            File.WriteAllText(license, "license");
            package.GetChild(ItemType.ThirdPartyLicenses).Property<FilePropertyValue>("Path").Source = license;
            // The tree is serialized before saving so it can be compared with what Open reads
            // back.
            var saved = Serialize(package);
            // Save and Open use the same path, so Open reads the archive just written.
            _dialogs.SaveAsFile = _dialogs.OpenFile = Path.Combine(_folder, "demo.package");
            await _viewModel.SaveAsCommand.ExecuteAsync(null);
            // Open with a package already open asks whether to save it first; No skips the save.
            _dialogs.Answers.Enqueue(PromptResult.No);

            await _viewModel.OpenCommand.ExecuteAsync(null);

            Assert.Empty(_dialogs.Errors);
            // Opening runs as a lengthy operation with a single task text.
            Assert.Equal(Resources.OpeningPackage, _engine.LengthyOperations.Last().Tasks.Single());
            package = _viewModel.Package;
            Assert.True(XNode.DeepEquals(saved, Serialize(package)));
            var workingFolder = package.ExtractionPath;
            // An opened package is extracted into a folder under the system temp path.
            Assert.StartsWith(Path.GetTempPath(), workingFolder);
            var component = package.GetChild(ItemType.Component);
            var source = component.GetChild(ItemType.File).Property<FilePropertyValue>("Path").Source;
            // After opening, the file item's source points into the extraction folder at the same
            // relative path as its zip entry.
            Assert.Equal(Path.Combine(workingFolder, "Package", "Component_0", "File_0", "a.txt"), source);
            Assert.Equal("A", File.ReadAllText(source));
            source = component.GetChild(ItemType.Folder).Property<FolderPropertyValue>("Path").Source;
            Assert.Equal("B", File.ReadAllText(Path.Combine(source, "b.txt")));
            // The component (1), the file (2) and the license's component (3) were read, so the next component gets 4.
            Assert.Equal(4, ((IItemWithIdProperty)Add(package, ItemType.Component)).Id);

            // A file that is no package: the error is shown, and the designer closes what it has (the user says No to saving).
            _dialogs.OpenFile = Path.Combine(_folder, "a.txt");
            // Two prompts come here and both are answered No; a prompt with nothing queued would
            // get the dialog's default result instead.
            _dialogs.Answers.Enqueue(PromptResult.No);
            _dialogs.Answers.Enqueue(PromptResult.No);
            await _viewModel.OpenCommand.ExecuteAsync(null);
            Assert.Single(_dialogs.Errors);
            Assert.Null(_viewModel.Package);
            // Closing the package also deleted its extraction folder.
            Assert.False(Directory.Exists(workingFolder));
        }

        [Fact]
        public async Task CheckRunsAsALengthyOperationAndStoresOneMessageForEachFaultOrThatThereAreNone()
        {
            var package = await NewPackage();
            await _viewModel.CheckCommand.ExecuteAsync(null);
            // A check runs as exactly one lengthy operation with one task; it has finished and
            // cannot be aborted.
            var operation = Assert.Single(_engine.LengthyOperations);
            Assert.Equal(new[] { Resources.CheckingPackage }, operation.Tasks);
            Assert.True(operation.Finished);
            Assert.False(operation.Abortable);
            // A package with no faults still gets one stored message, at Information severity.
            var message = Assert.Single(_messages.GetMessages(PackageDesignerMessageCategory.Singleton));
            Assert.Equal(Resources.CheckWithoutErrors, message.Text);
            Assert.Equal(Severity.Information, message.Severity);

            var general = package.GetChild(ItemType.General);
            // Three general properties get invalid values: a non-GUID Id, a version that does not
            // parse and a string reference that does not exist.
            Set(general, "Id", "no-guid", "Version", "1.x", "ReadMe", "$Missing");
            var component = package.GetChild(ItemType.Component);
            var file = (IItemWithIdProperty)component.GetChild(ItemType.File);
            // A second file item gets the first one's Id, producing a duplicate file Id. Its first
            // Overwrite option is set to a version comparison with no version given.
            var copy = AddFile(component, Path.Combine(_folder, "docs", "b.txt"));
            ((IItemWithIdProperty)copy).Id = file.Id;
            copy.Property<ExpandablePropertyValue>("Overwrite").Children.First().Value = "TargetVersionGreater";
            // The plug-in value is in the wrong format.
            Set(Add(component, ItemType.ProfileChange), "PlugIn", "{1234}", "Version", "1.0");
            // An external call's Installation child gets an Exit item whose Code "x" is not an
            // integer.
            var install = Add(component, ItemType.ExternalCall).GetChild(ItemType.Installation);
            Set(install, "FileName", "setup.exe");
            Set(Add(install, ItemType.Exit), "Code", "x");
            var second = (IItemWithIdProperty)Add(package, ItemType.Component);
            Set(second, "Name", "Second");
            // The second component takes the first one's Id, producing a duplicate component Id.
            second.Id = ((IItemWithIdProperty)component).Id;
            var strings = ((StringTableItem)package.GetChild(ItemType.StringTable)).Entries;
            // The Id Readme appears here and again in the file table below; the check reports that
            // as one duplicate string Id.
            strings.Add(new LocalizableString { Id = "Readme", Neutral = "x" });
            // The slash makes this an invalid string Id.
            strings.Add(new LocalizableString { Id = "a/b", Neutral = "x" });
            // Strings added without an Id yet are not written, so they are no duplicates.
            strings.Add(new LocalizableString { Neutral = "y" });
            strings.Add(new LocalizableString { Neutral = "z" });
            ((FileTableItem)package.GetChild(ItemType.FileTable)).Entries.Add(new LocalizableString { Id = "Readme", Neutral = "readme.txt" });
            // Deleting the source of the first file item makes the check report a missing file.
            File.Delete(Path.Combine(_folder, "a.txt"));

            await _viewModel.CheckCommand.ExecuteAsync(null);

            var texts = _messages.GetMessages(PackageDesignerMessageCategory.Singleton).Select(m => m.Text).ToList();
            var expected = new[]
            {
                // A version that does not parse leaves the property empty.
                string.Format(Resources.Required0PropertyEmpty1, Resources.Version, Resources.GeneralItemName),
                string.Format(Resources.Error_InvalidPackageId_0, "no-guid"),
                string.Format(Resources.Error_StringId_0_ReferencedByProp_1_DoesNotExist, "$Missing", Resources.ReadMe) + " [ Source: " + Resources.GeneralItemName + " (Demo) ]",
                string.Format(Resources.WrongFormat, "{1234}", Resources.ProfileChangeItemPlugInName),
                string.Format(Resources.Error_InvalidValue_0_ForIntProperty_1, "x", Resources.ExitItem_Code),
                string.Format(Resources.Error_File0DoesNotExist, Path.Combine(_folder, "a.txt")),
                Resources.Error_OverwriteVersionMustBeSet,
                string.Format(Resources.DuplicateStringId_0, "Readme"),
                string.Format(Resources.Error_InvalidStringId_0_WithFixHint, "a/b"),
                string.Format(Resources.Error_DuplicateFileId_0, file.Id),
                string.Format(Resources.Error_DuplicateComponentId_0, second.Id),
            };
            // Prefix matching is used because some messages carry a suffix, such as the source
            // part after the ReadMe error.
            Assert.All(expected, text => Assert.Contains(texts, t => t.StartsWith(text)));
            // The exact count means no other faults were reported, and the first check's message
            // was not kept alongside these.
            Assert.Equal(expected.Length, texts.Count);
        }

        [Fact]
        public async Task CloseAsksToSaveAndClosesOnNoOrAfterASuccessfulSave()
        {
            var package = await NewPackage();

            // Cancel at the save prompt keeps the package open.
            _dialogs.Answers.Enqueue(PromptResult.Cancel);
            await _viewModel.CloseCommand.ExecuteAsync(null);
            Assert.Same(package, _viewModel.Package);

            // Yes, but the user cancels the file dialog: nothing is saved, so nothing closes.
            _dialogs.Answers.Enqueue(PromptResult.Yes);
            // SaveAsFile is still null here, so the save dialog returns false.
            await _viewModel.CloseCommand.ExecuteAsync(null);
            Assert.Same(package, _viewModel.Package);

            // With a path now set, Yes saves to it and the package closes.
            _dialogs.OpenFile = _dialogs.SaveAsFile = Path.Combine(_folder, "demo.package");
            _dialogs.Answers.Enqueue(PromptResult.Yes);
            await _viewModel.CloseCommand.ExecuteAsync(null);
            Assert.Null(_viewModel.Package);
            Assert.True(File.Exists(_dialogs.SaveAsFile));
            // Each of the three closes asked exactly once.
            Assert.Equal(3, _dialogs.Prompts.Count);

            await _viewModel.OpenCommand.ExecuteAsync(null);
            var workingFolder = _viewModel.Package.ExtractionPath;
            Assert.True(Directory.Exists(workingFolder));
            // A signing file that does not exist would fail every save.
            _dialogs.Signing = new[] { Path.Combine(_folder, "missing.p12"), "secret", null };
            await _viewModel.SigningCommand.ExecuteAsync(null);
            // No skips the save, so the bad signing file is never loaded, and the close goes
            // ahead.
            _dialogs.Answers.Enqueue(PromptResult.No);
            await _viewModel.CloseCommand.ExecuteAsync(null);
            Assert.Null(_viewModel.Package);
            Assert.False(Directory.Exists(workingFolder));

            // Closing cleared the signing settings, so the next package saves unsigned.
            await NewPackage();
            _dialogs.SaveAsFile = Path.Combine(_folder, "next.package");
            await _viewModel.SaveAsCommand.ExecuteAsync(null);
            Assert.Empty(_dialogs.Errors);
            Assert.True(File.Exists(_dialogs.SaveAsFile));
            // No signing was recorded, so the earlier signing settings did not outlive the close.
            Assert.Empty(_packageEngine.Signings);
        }

        [Fact]
        public async Task SigningKeepsItsSettingsForSaveAndAWrongPasswordFailsTheSave()
        {
            // Needs an openssl executable on the path. The file lands in _folder, so Dispose
            // removes it.
            var certificate = MakePkcs12("secret");
            await NewPackage();
            var file = _dialogs.SaveAsFile = Path.Combine(_folder, "signed.package");

            // The three strings are the PKCS#12 file, its password and the time stamp URL, in the
            // order the dialog service assigns them.
            _dialogs.Signing = new[] { certificate, "secret", "http://tsa.test" };
            await _viewModel.SigningCommand.ExecuteAsync(null);
            // The first save is signed with a time stamp URL.
            await _viewModel.SaveAsCommand.ExecuteAsync(null);
            // Without a password, or with a blank time stamp URL:
            _dialogs.Signing = new[] { certificate, "", "http://tsa.test" };
            await _viewModel.SigningCommand.ExecuteAsync(null);
            await _viewModel.SaveCommand.ExecuteAsync(null);
            _dialogs.Signing = new[] { certificate, "secret", " " };
            await _viewModel.SigningCommand.ExecuteAsync(null);
            await _viewModel.SaveCommand.ExecuteAsync(null);

            Assert.Empty(_dialogs.Errors);
            // Each signed archive is built beside the build folder and then replaces the file.
            Assert.Equal(new[] { "CN=PackageJobsTest, http://tsa.test", "CN=PackageJobsTest, none" }, _packageEngine.Signings.Select(s => s.Substring(s.IndexOf(", ") + 2)));
            Assert.True(File.Exists(file));
            // The signed archive replaced the file, and no "-orig" file is left beside it.
            Assert.False(File.Exists(file + "-orig"));

            // A wrong password makes loading the PKCS#12 file fail during the save.
            _dialogs.Signing = new[] { certificate, "wrong", null };
            await _viewModel.SigningCommand.ExecuteAsync(null);
            await _viewModel.SaveCommand.ExecuteAsync(null);
            var error = Assert.Single(_dialogs.Errors);
            // Removing "{0}" leaves only the fixed text of the format, which the error must
            // contain whatever file name was inserted.
            Assert.Contains(Resources.Error_SignPackage_LoadPkcs12File0.Replace("{0}", ""), error);
            // The same error text is also stored as a designer message.
            Assert.Contains(_messages.GetMessages(PackageDesignerMessageCategory.Singleton), m => m.Text == error);
            // A failed save keeps the package saved before.
            Assert.True(File.Exists(file));

            // The failed save did not count: Close asks, Yes saves again, which fails again, so the package stays.
            _dialogs.Answers.Enqueue(PromptResult.Yes);
            // The failed save left the package unsaved, so Close prompts; Yes retries the save,
            // which fails again.
            await _viewModel.CloseCommand.ExecuteAsync(null);
            // This is the only prompt in this test, since no earlier command asked.
            Assert.Single(_dialogs.Prompts);
            Assert.Equal(2, _dialogs.Errors.Count);
            Assert.NotNull(_viewModel.Package);

            // Signing itself fails, as when the time stamp server cannot be reached: the package saved before stays too.
            ComponentModel.Singleton.Register(new FailingPackageEngine());
            _dialogs.Signing = new[] { certificate, "secret", "http://tsa.test" };
            await _viewModel.SigningCommand.ExecuteAsync(null);
            await _viewModel.SaveCommand.ExecuteAsync(null);
            // The error comes from the signing step rather than from loading the PKCS#12 file.
            Assert.Contains(Resources.Error_SignPackage_Signing0.Replace("{0}", ""), _dialogs.Errors.Last());
            Assert.True(File.Exists(file));
        }

        /// <summary>New, then what the user fills in: package name and version, a component with a file item and a folder item.</summary>
        private async Task<PackageItem> NewPackage()
        {
            await _viewModel.NewCommand.ExecuteAsync(null);
            var package = _viewModel.Package;
            var general = package.GetChild(ItemType.General);
            // Name and Version are filled in so the package passes the check and can be saved.
            general.Property<IPropertyValue>("Name").Value = "Demo";
            general.Property<IPropertyValue>("Version").Value = "1.2.3.4";
            var component = package.GetChild(ItemType.Component);
            component.Property<IPropertyValue>("Name").Value = "Main";
            AddFile(component, Path.Combine(_folder, "a.txt"));
            // The folder item points at docs, whose single file b.txt ends up under Folder_0/docs
            // in the archive.
            var folder = Add(component, ItemType.Folder);
            folder.Property<FolderPropertyValue>("Path").Source = Path.Combine(_folder, "docs");
            folder.Property<IPropertyValue>("TargetFolder").Value = "$(Docs)";
            return package;
        }

        private static IPackageDesignerItem AddFile(IPackageDesignerItem component, string source)
        {
            // Creates the file item through the context menu, then sets its source and target
            // folder placeholder.
            var file = Add(component, ItemType.File);
            file.Property<FilePropertyValue>("Path").Source = source;
            file.Property<IPropertyValue>("TargetFolder").Value = "$(Target)";
            return file;
        }

        /// <summary>Adds a child as the item's context menu does.</summary>
        private static IPackageDesignerItem Add(IPackageDesignerItem parent, ItemType type)
        {
            // The menu entry is found by the standard item name from ItemProvider. Single throws
            // unless exactly one entry has that name.
            var name = new ItemProvider(new WeakReferenceMessenger()).GetStandardName(type);
            parent.ContextMenuItems.Single(c => c.Name == name).Command.Execute(null);
            // The item just added is taken to be the last child of that type.
            return parent.Children.Last(c => c.ItemType == type);
        }

        private static XDocument Serialize(PackageItem package)
        {
            // Serializes into an empty document, so two calls on equal trees can be compared with
            // XNode.DeepEquals.
            var document = new XDocument();
            package.Serialize(document);
            return document;
        }

        /// <summary>
        /// A PKCS#12 file with a new self-signed certificate (CN=PackageJobsTest) and the given password, made with openssl.
        /// Mono reads only the older SHA1/3DES encryption of PKCS#12, hence the -keypbe, -certpbe and -macalg options.
        /// </summary>
        private string MakePkcs12(string password)
        {
            var key = Path.Combine(_folder, "key.pem");
            var certificate = Path.Combine(_folder, "certificate.pem");
            var pkcs12 = Path.Combine(_folder, "certificate.p12");
            // Makes an unencrypted 1024-bit RSA key and a self-signed certificate valid for two
            // days.
            OpenSsl($"req -x509 -newkey rsa:1024 -nodes -subj /CN=PackageJobsTest -days 2 -keyout \"{key}\" -out \"{certificate}\"");
            // Bundles the key and certificate into the PKCS#12 file under the given password.
            OpenSsl($"pkcs12 -export -in \"{certificate}\" -inkey \"{key}\" -out \"{pkcs12}\" -passout pass:{password} -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return pkcs12;
        }

        private static void OpenSsl(string arguments)
        {
            // Standard error is redirected so it can serve as the failure message if openssl exits
            // with an error.
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before waiting, so a full pipe cannot block
                // the process.
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error);
            }
        }

        /// <summary>The host's package engine with a signing that fails.</summary>
        private sealed class FailingPackageEngine : IPackageEngine11
        {
            /// <summary>
            /// Every signing call throws an IOException, standing in for an unreachable time stamp
            /// server.
            /// </summary>
            public void SignPackageFile(string source, string target, X509Certificate2 certificate, string timeStampAuthority) =>
                throw new IOException("The time stamp server cannot be reached.");
        }

        /// <summary>Stands in for the designer's view factory (the real view needs WPF): the frame finds it by the same type GUID.</summary>
        [TypeGuid("{D4E401BC-4160-4385-9EB1-B5F2768B6904}")]
        private sealed class TestViewFactory : IViewFactory
        {
            public Icon LargeIcon => null;

            public Icon SmallIcon => null;

            public string Description => "test view factory";

            public string Name => nameof(TestViewFactory);

            /// <summary>
            /// Each call returns a new TestView, which the command then adds to the frame.
            /// </summary>
            public IView Create() => new TestView();
        }

        /// <summary>
        /// A view with no control or panes that supports no standard commands; it only needs to be
        /// counted and activated in the frame.
        /// </summary>
        private sealed class TestView : IView
        {
            public string Description => "test view";

            public string ToolTipText => Description;

            public Icon SmallIcon => null;

            public Icon LargeIcon => null;

            public Control Control => null;

            public Control[] Panes => new Control[0];

            public string Caption => Description;

            public DockingPosition DefaultDockingPosition => DockingPosition.Floated;

            public DockingPosition PossibleDockingPositions => DockingPosition.All;

            /// <summary>
            /// No standard command is ever available, so ExecuteStandardCommand does nothing.
            /// </summary>
            public bool CanExecuteStandardCommand(Guid commandGuid) => false;

            public void ExecuteStandardCommand(Guid commandGuid)
            {
            }
        }
    }
}
