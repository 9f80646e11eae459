using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.HostStandIn;
using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using ELREVIA.PackageDesigner.Properties;
using Xunit;
using static ElreVia.Tests.ItemTree;

namespace ElreVia.Tests
{
    /// <summary>Dependencies, package references, the required installer version and the visualization reference.</summary>
    public sealed class DependencyTests : IDisposable
    {
        /// <summary>
        /// Kept as a field because tests queue prompt answers on it and read its recorded lines; a
        /// prompt with no queued answer takes its default.
        /// </summary>
        private readonly MessageService _host = new MessageService();
        /// <summary>
        /// A GUID in the name keeps the folders of separate test instances apart; the folder holds
        /// the profile file, the saved package and loaded manifests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DependencyTests-" + Guid.NewGuid().ToString("N"));

        public DependencyTests()
        {
            // Clearing first drops the registrations left by any earlier test, so only the three
            // services below are present.
            ComponentModel.Singleton.Clear();
            ComponentModel.Singleton.Register(new Engine());
            ComponentModel.Singleton.Register(_host);
            ComponentModel.Singleton.Register(new MessageStorage());
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Deletes recursively, since saving and loading leave subfolders behind.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void DependenciesAndReferencedVersionRangesAreSavedAndOpenedAndTheirFormatsChecked()
        {
            // A null folder opens a package that is not read from disk, unlike Load, which passes
            // a folder holding a written manifest.
            var package = Open(null);
            Set(package.GetChild(ItemType.General), "Name", "Tool", "Version", "1.0.0.0");
            var main = package.GetChild(ItemType.Component);
            Set(main, "Name", "Main");
            var dependencies = main.Add(ItemType.Dependencies);
            var minimum = dependencies.Add(ItemType.MinimumPluginVersionDependency);
            // Version 1.2 has only two parts and still passes Check, as the empty result below
            // shows.
            Set(minimum, "PlugIn", Guid.NewGuid().ToString(), "Version", "1.2");
            var maximum = dependencies.Add(ItemType.MaximumPluginVersionDependency);
            Set(maximum, "PlugIn", Guid.NewGuid().ToString(), "Version", "3.0.0.0");
            var profile = Path.Combine(_folder, "tool.profile.xml");
            // A profile file is written first so that the minimum profile dependency points at a
            // path that exists.
            File.WriteAllText(profile, "<Profile />");
            Set(dependencies.Add(ItemType.MinimumProfileDependency), "Path", profile);
            var references = package.GetChild(ItemType.PackageReferences);
            var range = references.Add(ItemType.ReferencedPackage);
            // The constraint saved for a reference follows from which ends are set: 1.0 to 2.0
            // saves as NewestBetween, equal ends of 1.5 as Exact, only ToVersion 3.0 as
            // NewestBefore, and neither as Newest.
            Set(range, "ReferencedPackageId", "Between", "FromVersion", "1.0", "ToVersion", "2.0");
            Set(references.Add(ItemType.ReferencedPackage), "ReferencedPackageId", "Exact", "FromVersion", "1.5", "ToVersion", "1.5");
            Set(references.Add(ItemType.ReferencedPackage), "ReferencedPackageId", "Before", "ToVersion", "3.0");
            Set(references.Add(ItemType.ReferencedPackage), "ReferencedPackageId", "Newest");

            // Check must be empty before saving, because an invalid range makes serialization
            // throw, as shown further down.
            Assert.Empty(package.Check());
            var reopened = SaveAndOpen(package, Path.Combine(_folder, "package"));
            // Comparing the XML of both packages shows that saving and reopening lose nothing.
            Assert.Equal(package.ToXElement().ToString(), reopened.ToXElement().ToString());
            // The selector renders each constraint as its element name followed by the values of
            // its children, so Exact with one child 1.5 becomes "Exact 1.5" and Newest with no
            // children stays "Newest".
            Assert.Equal(
                new[] { "NewestBetween 1.0 2.0", "Exact 1.5", "NewestBefore 3.0", "Newest" },
                reopened.ToXElement().Descendants("ReferencedPackageVersionConstraint").Select(c => string.Join(" ", c.Elements().Select(e => e.Name + e.Elements().Aggregate("", (s, v) => s + " " + v.Value)))));
            // The first reference also reads back its range ends as properties, not only as XML.
            Assert.Equal(new[] { "1.0", "2.0" }, new[] { "FromVersion", "ToVersion" }.Select(v => reopened.GetChild(ItemType.PackageReferences).Children[0].GetPropertyValue(v)));

            // Malformed GUIDs and versions are reported; a range whose end lies before its start is reported and not saved.
            Set(minimum, "Version", "1.x");
            // A braced value far too short for a GUID is reported as the wrong format for the
            // PlugIn name.
            Set(maximum, "PlugIn", "{1234}");
            // Raising FromVersion to 2.1 puts the range's start after its end of 2.0.
            Set(range, "FromVersion", "2.1");
            // Assert.Equal compares in order, so Check must yield the minimum dependency's
            // message, then the maximum's, then the reference's.
            Assert.Equal(
                new[]
                {
                    string.Format(Resources.WrongFormat, "1.x", Resources.Version),
                    string.Format(Resources.WrongFormat, "{1234}", Resources.PlugInName),
                    string.Format(Resources.Error_InvalidVersionRange_0_1, "2.1", "2.0"),
                },
                package.Check().Select(m => m.Text));
            // Serializing the references alone throws with the same range message, so an invalid
            // range cannot be written to a manifest.
            Assert.Equal(string.Format(Resources.Error_InvalidVersionRange_0_1, "2.1", "2.0"),
                Assert.Throws<SerializationException>(() => references.Serialize(new XElement("Package"))).Message);

            // On load, a version that does not parse leaves the range open; a missing or unknown constraint and an unknown dependency are refused.
            Assert.Equal(new string[] { null, null }, new[] { "FromVersion", "ToVersion" }.Select(v => Load(References("<Exact><Version>x</Version></Exact>")).GetChild(ItemType.PackageReferences).Children[0].GetPropertyValue(v)));
            // A reference with no constraint element fails the whole load with a
            // SerializationException naming the missing element.
            Assert.Equal(string.Format(Resources.Error_MissingXmlElement_0, "ReferencedPackageVersionConstraint"),
                Assert.Throws<SerializationException>(() => Load("<PackageReferences><ReferencedPackage><ReferencedPackageId>A</ReferencedPackageId></ReferencedPackage></PackageReferences>")).Message);
            // A constraint element the loader does not know, here Oldest, is refused by name.
            Assert.Equal(string.Format(Resources.Error_UnsupportedXmlElement_0, "Oldest"), Assert.Throws<SerializationException>(() => Load(References("<Oldest />"))).Message);
            // A MinimumPlugInVersion element under Dependencies is refused on load; the test
            // asserts only that its tag appears in the message.
            Assert.Contains("<MinimumPlugInVersion>", Assert.Throws<SerializationException>(() =>
                Load("<Components><Component><General /><Dependencies><MinimumPlugInVersion><Minimum>1.0</Minimum></MinimumPlugInVersion></Dependencies></Component></Components>")).Message);
        }

        [Fact]
        public void AnItemThatNeedsANewerInstallerRaisesTheRequiredVersionAfterThePrompt()
        {
            var package = Open(null);
            var required = package.GetChild(ItemType.General).Property<VersionProperty>("RequiredInstallerVersion");
            var references = package.GetChild(ItemType.PackageReferences);
            Assert.Equal("3.4.1.0", required.Value);

            // The queued No answers only the next prompt; the second Add finds the queue empty and
            // takes the default, which raises the version to 3.5.17.0.
            _host.Answers.Enqueue(PromptResult.No);
            references.Add(ItemType.ReferencedPackage);
            // The prompt names the item by its display name and its constraint, Newest for a
            // reference with no versions, and then the version it needs.
            Assert.Equal(
                "Prompt: " + string.Format(Resources.Item_0_RequiresInstallerVersion_1_RaisePrompt, $"{Resources.ReferencedPackageItemName} ({Resources.Newest})", "3.5.17.0") + " -> No",
                _host.Lines.Last());
            Assert.Equal("3.4.1.0", required.Value);
            references.Add(ItemType.ReferencedPackage);
            Assert.Equal("3.5.17.0", required.Value);

            // A required compiler version asks OK (keep the version) or Cancel (raise it, the default).
            var main = package.GetChild(ItemType.Component);
            // Yes is the answer that keeps the version here, so the assertion after it still sees
            // 3.5.17.0.
            _host.Answers.Enqueue(PromptResult.Yes);
            Set(main, "RequiredCompilerVersion", "3.5.0.0");
            Assert.Equal("Prompt: " + string.Format(Resources.RaiseRequiredInstallerVersionForCompilerVersion, "3.5.18.0", "3.5.18.0") + " -> Yes", _host.Lines.Last());
            Assert.Equal("3.5.17.0", required.Value);
            // With no answer queued, another compiler version takes the default and raises the
            // installer version to 3.5.18.0.
            Set(main, "RequiredCompilerVersion", "3.5.1.0");
            Assert.Equal("3.5.18.0", required.Value);

            // An item that needs less asks nothing.
            var prompts = _host.Lines.Count;
            main.Add(ItemType.VisualizationExtension);
            // Comparing line counts rather than the last line proves that no prompt was recorded
            // at all.
            Assert.Equal(prompts, _host.Lines.Count);
            Assert.Equal("3.5.18.0", required.Value);
        }

        [Fact]
        public void AnHtml5ControlAddsTheVisualizationReferenceOrRaisesItsVersion()
        {
            var package = Open(null);
            var visualization = package.GetChild(ItemType.Component).Add(ItemType.VisualizationExtension);
            var references = package.GetChild(ItemType.PackageReferences);

            _host.Answers.Enqueue(PromptResult.No);
            Set(visualization, "Html5Control", "True");
            Assert.Equal("Prompt: " + string.Format(Resources.RaiseVisReferenceFor, Resources.Html5Control, "4.2.0.0", "4.2.0.0") + " -> No", _host.Lines.Last());
            Assert.Empty(references.Children);
            // Clearing the flag asks nothing; setting it again adds the reference when the user agrees (the default).
            var prompts = _host.Lines.Count;
            // An empty string clears the flag.
            Set(visualization, "Html5Control", "");
            Assert.Equal(prompts, _host.Lines.Count);
            Set(visualization, "Html5Control", "True");
            var reference = Assert.Single(references.Children);
            Assert.Equal(
                new[] { "ELREVIA.Visualization", "4.2.0.0", "4.255.255.255", "False" },
                new[] { "ReferencedPackageId", "FromVersion", "ToVersion", "ReferenceOptional" }.Select(reference.GetPropertyValue));

            // An older reference is raised to the version needed, again after the prompt.
            Set(reference, "FromVersion", "4.0.0.0");
            _host.Answers.Enqueue(PromptResult.No);
            Set(visualization, "Html5Control", "False");
            Assert.Equal("4.0.0.0", reference.GetPropertyValue("FromVersion"));
            Set(visualization, "Html5Control", "True");
            Assert.Equal("4.2.0.0", reference.GetPropertyValue("FromVersion"));
            // The existing reference is raised in place; no second one is added.
            Assert.Single(references.Children);
        }

        /// <summary>
        /// Wraps one constraint in a package-references section with the fixed package id A, so the
        /// load checks vary only the constraint.
        /// </summary>
        private static string References(string constraint) =>
            $"<PackageReferences><ReferencedPackage><ReferencedPackageId>A</ReferencedPackageId><ReferencedPackageVersionConstraint>{constraint}</ReferencedPackageVersionConstraint></ReferencedPackage></PackageReferences>";

        /// <summary>Opens a package whose manifest holds these elements.</summary>
        private PackageItem Load(string elements)
        {
            // Every Load writes to the same load subfolder, so each call overwrites the previous
            // manifest.
            var folder = Path.Combine(_folder, "load");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "package.manifest"), "<Package>" + elements + "</Package>");
            return Open(folder);
        }
    }
}
