using System;
using System.CodeDom.Compiler;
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
using Microsoft.CSharp;
using Xunit;
using static ElreVia.Tests.ItemTree;
using Resources = ELREVIA.PackageDesigner.Properties.Resources;

namespace ElreVia.Tests
{
    /// <summary>Device description and plug-in items of a new package, with the host's stand-in doing the host's part.</summary>
    public class DeviceAndPlugInTests : IDisposable
    {
        private readonly Engine _engine = new Engine();
        private readonly MessageService _host = new MessageService();
        private readonly MessageStorage _messages = new MessageStorage();
        /// <summary>
        /// Choose sets OpenFile and FilterIndex on this service before opening a dialog, and tests
        /// read the filter each dialog was given from Filters.
        /// </summary>
        private readonly TestDialogService _dialogs = new TestDialogService();
        private readonly PackageDesignerViewModel _viewModel;
        /// <summary>
        /// A random name keeps test folders apart; the device list file later borrows this name so
        /// its copies can be found again.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DeviceAndPlugInTests-" + Path.GetRandomFileName());

        public DeviceAndPlugInTests()
        {
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(_engine);
            ComponentModel.Singleton.Register(_host);
            ComponentModel.Singleton.Register(_messages);
            Directory.CreateDirectory(_folder);
            // Created last, once the component model already holds the engine and both message
            // services.
            _viewModel = new PackageDesignerViewModel(new WeakReferenceMessenger(), _dialogs);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public async Task ADeviceDescriptionBringsItsLibrariesAndLocalFiles()
        {
            var component = await NewComponent();
            var messenger = _viewModel.GetMessenger();
            var provider = new ItemProvider(messenger);

            // No converter registered (the converters are kept once found, so this comes first): the file dialog offers nothing.
            Choose(new DeviceDescriptionItem(component, provider, provider, _dialogs, messenger), null);
            // An empty filter string means the dialog was opened with no file types to offer.
            Assert.Equal("", _dialogs.Filters.Last());

            // Two converter factories, each with its own dialog filter; the dialog later lists the
            // one registered second first, as asserted below.
            ComponentModel.Singleton.Register(new DeviceDescriptionConverterFactory("Device descriptions|*.devdesc.xml"));
            ComponentModel.Singleton.Register(new DeviceDescriptionConverterFactory("Device description lists|*.devices"));
            ComponentModel.Singleton.Register(new DeviceRepository());
            ComponentModel.Singleton.RegisterType(typeof(DeviceObjectFactory));
            ComponentModel.Singleton.RegisterType(typeof(PlaceholderResolution));
            var libraries = new LibraryManager();
            // The further arguments to DevLib's entry name a placeholder and the library Missing,
            // which is never added itself and so shows up in the report.
            libraries.Add("DevLib, 1.0.0.0 (Acme)", Write("devlib.compiled-library", ""), "#UtilPh", "Missing, 9.0.0.0 (Acme)");
            libraries.Add("Util, 1.0.0.0 (Acme)", Write("util.compiled-library", ""));
            // Io is registered with a path that is never written, so its file is missing and the
            // report lists it.
            libraries.Add("Io, 2.0.0.0 (Acme)", Path.Combine(_folder, "io.compiled-library"));
            libraries.Add("Extra, 1.0.0.0 (Acme)", Write("extra.compiled-library", ""));
            ComponentModel.Singleton.Register(libraries);
            var targets = new TargetSettingsManager();
            targets.Add(new DeviceIdentification(4096, "0001 0002", "1.0.0.0"), new TargetSettings
            {
                { @"library-management\placeholder-libraries\UtilPh", "Util, 1.0.0.0 (Acme)" },
                { @"library-management\placeholder-libraries\IoPh", "Io, 2.0.0.0 (Acme)" },
                { @"library-management\placeholder-libraries\ExtraPh", "Extra, 1.0.0.0 (Acme)" },
            });
            ComponentModel.Singleton.Register(targets);

            // This item is added to the component as a child, unlike the first one, which was only
            // used to open the dialog.
            var device = new DeviceDescriptionItem(component, provider, provider, _dialogs, messenger);
            component.AddChild(device);
            // The icon exists beside the description but manual.pdf does not, which Check reports
            // and packing leaves out.
            Write("plc.ico", "icon");
            var file = Write("plc.devdesc.xml", @"<DeviceDescription>
  <Device type='4096' id='0001 0002' version='1.0.0.0'>
    <RequiredLib libname='DevLib' version='1.0.0.0' vendor='Acme' />
    <Connector><RequiredLib libname='Io' version='1.0.0.0' vendor='Acme' placeholderlib='IoPh' /><RequiredLib libname='Absent' version='1.0.0.0' vendor='Acme' /></Connector>
  </Device>
  <Files><LocalFile>plc.ico</LocalFile><LocalFile>manual.pdf</LocalFile></Files>
</DeviceDescription>");

            // The prompt lists the libraries found; declined, nothing is added.
            _host.Answers.Enqueue(PromptResult.No);
            // The queued No answers the library prompt, and the dialog's filter joins both
            // converters' filters.
            Choose(device, file);
            Assert.Equal("Device description lists|*.devices|Device descriptions|*.devdesc.xml", _dialogs.Filters.Last());
            Assert.Equal(file, device.Property<FilePropertyValue>("Path").Source);
            var prompt = _host.Lines.Last();
            // Only these three names are checked; the prompt may hold more text.
            Assert.True(new[] { "DevLib, 1.0.0.0", "Util, 1.0.0.0", "Io, 2.0.0.0" }.All(prompt.Contains), prompt);
            Assert.Empty(component.Children.OfType<LibraryItem>());

            // Accepted: the libraries whose files the library manager has become Library items; the others are reported.
            Choose(device, file);
            // The file names are sorted for the comparison; Io is absent because its file was
            // never written.
            Assert.Equal(
                new[] { "devlib.compiled-library", "extra.compiled-library", "util.compiled-library" },
                component.Children.OfType<LibraryItem>().Select(l => Path.GetFileName(l.Property<FilePropertyValue>("Path").Source)).OrderBy(n => n));
            // Read from the last recorded line, the report is an Information message naming what
            // could not be added; Util was added and so is not in it.
            var report = _host.Lines.Last();
            Assert.StartsWith("Information: ", report);
            Assert.True(new[] { "Missing, 9.0.0.0 (Acme)", "Absent", "Io, 2.0.0.0 (Acme)" }.All(report.Contains), report);
            Assert.DoesNotContain("Util", report);

            Assert.Equal(
                new[] { string.Format(Resources.Error_File0InDevDesc1DoesNotExist, "manual.pdf", "plc.devdesc.xml") },
                device.Check().Select(m => m.Text));
            var build = Path.Combine(_folder, "build");
            // Packing copies the description and its existing local file into a folder at the
            // item's tree path under build.
            device.PackContentToPackage(build);
            Assert.Equal(new[] { "plc.devdesc.xml", "plc.ico" }, Directory.GetFiles(Path.Combine(build, device.GetTreePath())).Select(Path.GetFileName).OrderBy(n => n));

            // Another format goes through its converter: each description it gives is a devdesc.xml, the second one a new item.
            var list = Write(Path.GetFileName(_folder) + ".devices", @"<Devices>
  <DeviceDescription><Device type='4096' id='0003' version='1.0.0.0' /></DeviceDescription>
  <Readme />
  <DeviceDescription><Device type='4096' id='0004' version='1.0.0.0' /></DeviceDescription>
</Devices>");
            var converted = new DeviceDescriptionItem(component, provider, provider, _dialogs, messenger);
            component.AddChild(converted);
            try
            {
                // Filter index 1 picks the first filter in the dialog string, the lists converter;
                // the Readme element between the two descriptions is skipped with a warning.
                Choose(converted, list, 1);
                // The first description stays in the chosen item, and the second becomes a new
                // DeviceDescriptionItem, the last of that type under the component.
                var second = component.Children.OfType<DeviceDescriptionItem>().Last().Property<FilePropertyValue>("Path").Source;
                // The second output carries the list's name with -1 appended before the
                // devdesc.xml extension.
                Assert.Equal(Path.GetFileNameWithoutExtension(list) + "-1.devdesc.xml", Path.GetFileName(second));
                // A copy of the list sits beside each converted output.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(second), Path.GetFileName(list))));
                Assert.Equal("0004", (string)System.Xml.Linq.XDocument.Load(second).Root.Element("Device").Attribute("id"));
                Assert.Contains("Warning: " + string.Format(Resources.ImportDeviceDescriptionNotification, list, "<Readme> is no device description; skipped."), _host.Lines);
                // The conversion ran as a lengthy operation on the engine; its first task text
                // counts the two files, and it has finished by the time Choose returns.
                var operation = _engine.LengthyOperations.Last();
                Assert.Equal($"{Resources.ConvertingDeviceDescription} (2 file)", operation.Tasks.First());
                Assert.True(operation.Finished);
            }
            finally
            {
                // Each converted description lies in a folder of its own under the engine's temporary folder, with a copy of the list.
                foreach (var folder in Directory.GetDirectories(_engine.TemporaryFileService.GetTempFolder("PackageDesigner"), "*", SearchOption.AllDirectories)
                    .Where(f => File.Exists(Path.Combine(f, Path.GetFileName(list)))))
                {
                    // These folders lie outside _folder, so Dispose would not remove them;
                    // deleting them here keeps converted files from piling up in the engine's
                    // temporary folder.
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public async Task APlugInIsCheckedAndPackedWithWhatItReferences()
        {
            var component = await NewComponent();
            var plugIn = component.Add(ItemType.PlugIn);
            var path = plugIn.Property<FilePropertyValue>("Path");
            var path64 = plugIn.Property<FilePropertyValue>("Pathx64");
            // Tool derives from Helper's Base, so each Tool build needs a Helper compiled beside
            // it; the x86 Tool gets an x86 Helper of its own.
            var helper = Compile("plugin", "Helper", "public class Base {}");
            var tool = Compile("plugin", "Tool.plugin", Tool, "anycpu", helper);
            var tool86 = Compile("x86", "Tool.plugin", Tool, "x86", Compile("x86", "Helper", "public class Base {}"));
            // Other is an x64 assembly with another name, carrying only a version attribute.
            var other64 = Compile("x64", "Other.plugin", "[assembly: System.Reflection.AssemblyVersion(\"1.2.3.4\")]", "x64");
            // Named like a plug-in but holding plain text instead of an assembly.
            var fake = Write("fake.plugin.dll", "no assembly");
            var missing = Path.Combine(_folder, "missing.plugin.dll");

            // A file without a plug-in GUID is taken without a prompt, and Check finds it is no plug-in.
            var prompts = _host.Lines.Count;
            // Setting Source directly, without the dialog, is enough to run the item's plug-in
            // checks and prompt.
            path.Source = fake;
            Assert.Equal(prompts, _host.Lines.Count);
            Assert.Equal(new[] { string.Format(Resources.File0NotAValidPlugIn, fake) }, Texts(plugIn));
            path.Source = missing;
            Assert.Equal(new[] { string.Format(Resources.Error_File0DoesNotExist, missing) }, Texts(plugIn));

            // An assembly without a plug-in GUID is no plug-in either.
            path.Source = helper;
            Assert.Equal(new[] { string.Format(Resources.File0NotAValidPlugIn, helper) }, Texts(plugIn));

            // A plug-in asks for a profile change; declined, none is added; accepted (the default), one for its GUID and version.
            _host.Answers.Enqueue(PromptResult.No);
            path.Source = tool;
            Assert.Equal("Prompt: " + Resources.PromptForProfileChange + " -> No", _host.Lines.Last());
            Assert.Empty(component.Children.OfType<ProfileChangeItem>());
            // Going through missing first makes tool a new value again, so the prompt comes a
            // second time; with no answer queued the default adds the profile change.
            path.Source = missing;
            path.Source = tool;
            var profileChange = Assert.Single(component.Children.OfType<ProfileChangeItem>());
            // The profile change takes its GUID and version from the assembly attributes in Tool's
            // source.
            Assert.Equal(new[] { "0d6f3a52-1c9e-4b8a-a3f7-5e2d8c4b9a10", "1.2.3.4" }, new[] { "PlugIn", "Version" }.Select(profileChange.GetPropertyValue));
            Assert.Empty(Texts(plugIn));

            // An x86 build of the same plug-in on the x64 path is reported as the wrong
            // architecture, naming the property and the item.
            path64.Source = tool86;
            Assert.Equal(new[] { string.Format(Resources.ArchitectureOfPlugIn0Incorecct12, "Tool.plugin.dll", path64.Name, "PlugIn") }, Texts(plugIn));
            // An x64 assembly with a different name is reported as a different assembly.
            path64.Source = other64;
            Assert.Equal(new[] { string.Format(Resources.DifferentAssemblies, "PlugIn") }, Texts(plugIn));
            path64.Source = missing;
            Assert.Equal(new[] { string.Format(Resources.File0SpecifiedIn12DoesNotExist, missing, path64.Name, "PlugIn") }, Texts(plugIn));

            // Packed: the plug-in and the reference beside it; the x64 variant's folder; the host's assembly is reported.
            path64.Source = other64;
            var build = Path.Combine(_folder, "build");
            _viewModel.Package.PackContentToPackage(build);
            var folder = Path.Combine(build, plugIn.GetTreePath());
            // Helper.dll is copied because Tool references it, while the reference to the host's
            // assembly is not copied but reported as a single message in the package designer
            // category.
            Assert.Equal(new[] { "Helper.dll", "Tool.plugin.dll" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "Other.plugin.dll" }, Directory.GetFiles(Path.Combine(folder, "x64")).Select(Path.GetFileName));
            var reported = Assert.Single(_messages.GetMessages(PackageDesignerMessageCategory.Singleton)).Text;
            Assert.StartsWith("Tool.plugin.dll: ", reported);
            Assert.Contains(typeof(PlugInGuidAttribute).Assembly.GetName().Name, reported);
        }

        private const string Tool = "[assembly: _3S.ElreVia.Core.Components.PlugInGuid(\"0d6f3a52-1c9e-4b8a-a3f7-5e2d8c4b9a10\")]\n"
            + "[assembly: System.Reflection.AssemblyVersion(\"1.2.3.4\")]\npublic class Tool : Base {}";

        /// <summary>
        /// Runs the view model's New command and returns the new package's Component child.
        /// </summary>
        private async Task<IPackageDesignerItem> NewComponent()
        {
            await _viewModel.NewCommand.ExecuteAsync(null);
            return _viewModel.Package.GetChild(ItemType.Component);
        }

        /// <summary>
        /// Check's message texts as an array, for comparing with the expected lists.
        /// </summary>
        private static string[] Texts(IPackageDesignerItem item) => item.Check().Select(m => m.Text).ToArray();

        /// <summary>
        /// Picks the file in the item's file dialog. Import resets the WinForms cursor last; Mono without a display
        /// cannot, and that is all that fails here.
        /// </summary>
        private void Choose(IPackageDesignerItem item, string file, int? filterIndex = null)
        {
            _dialogs.OpenFile = file;
            _dialogs.FilterIndex = filterIndex;
            try
            {
                item.Property<FilePropertyValue>("Path").OpenFileDialogCommand.Execute(null);
            }
            catch (TypeInitializationException e) when (e.TypeName == "System.Windows.Forms.XplatUI")
            {
            }
        }

        /// <summary>
        /// Writes the text to a file in the test folder and returns its full path.
        /// </summary>
        private string Write(string name, string text)
        {
            var file = Path.Combine(_folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>Compiles a small assembly into a folder of its own; the host's assembly is at hand for the plug-in attribute.</summary>
        private string Compile(string folder, string name, string source, string platform = "anycpu", params string[] references)
        {
            // The folder argument gives each output its own directory, so the plugin, x86 and x64
            // builds of same-named Tool and Helper do not overwrite each other.
            var file = Path.Combine(_folder, folder, name + ".dll");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The host assembly is always appended after the given references, and the platform
            // option sets the architecture that the plug-in item checks.
            var parameters = new CompilerParameters(references.Append(typeof(PlugInGuidAttribute).Assembly.Location).ToArray(), file) { CompilerOptions = "/platform:" + platform };
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            // A compile error fails the test, with all compiler errors joined into the message.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>()));
            return file;
        }
    }
}
