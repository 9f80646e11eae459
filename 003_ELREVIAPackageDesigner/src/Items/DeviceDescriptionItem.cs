/*
 * Represents a device description file in a package through two properties, a mandatory "Path"
 * file property and an optional "Annotation" text. When the user picks a file, the nested handler
 * chooses a converter factory by the dialog's filter index. A file ending in devdesc.xml is kept
 * as it is, while other formats are converted into one or more devdesc.xml files in a temporary
 * folder. The first converted file replaces the selection, and further ones become sibling items.
 * Required libraries can be added as sibling Library items. Packing copies the local files named
 * in the XML, and Check reports any that are missing. The static factory list is filled by
 * CreateFilter, which must have run before Import, because Import indexes into that list.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using ELREVIA.PackageDesigner.Utils;

using CommunityToolkit.Mvvm.Messaging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Device;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.Utilities;

using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items;

/// <summary>
/// A device description resource item
/// </summary>
public sealed class DeviceDescriptionItem : AbstractPathBasedItem
{
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Holds a back-reference to this item, so converted extra outputs and libraries are added to
    /// this item's parent.
    /// </summary>
    private readonly DeviceDescriptionHandler _deviceDescriptionHandler;

    /// <inheritdoc />
    public override string DisplayName => Resources.DeviceDescriptionItemName;

    /// <inheritdoc />
    public override ItemType ItemType => ItemType.DeviceDescription;

    /// <inheritdoc />
    public override string SerializationName => "DeviceDescription";

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceDescriptionItem" /> class.
    /// </summary>
    /// <param name="parent">Item's parent</param>
    /// <param name="packageDesignerItemProvider">Item provider used in this package designer session</param>
    /// <param name="packageContext">Item's context</param>
    /// <param name="dialogService">Dialog service backend implementation</param>
    /// <param name="messenger">Default messenger instance of the application</param>
    public DeviceDescriptionItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext,
        IDialogService dialogService, IMessenger messenger)
        : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null)
    {
    }

    /// <summary>
    /// The optional file becomes the initial Source of the Path property through GetValues.
    /// </summary>
    public DeviceDescriptionItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext,
        IDialogService dialogService, IMessenger messenger, string? file)
        : base(
            parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, file), messenger)
    {
        _deviceDescriptionHandler = new DeviceDescriptionHandler(this);
        _dialogService = dialogService;
        // The returned flag is ignored because GetValues always yields a "Path" property. The
        // callback is attached so that selecting a file in the dialog starts an import.
        _ = this.GetProperty<FilePropertyValue>("Path", out var filevalue);
        filevalue.FileSelectedCallback = FileSelectedCallback;
    }

    /// <inheritdoc />
    public override void PackContentToPackage(string baseDir)
    {
        if (this.GetProperty<FilePropertyValue>("Path", out var fv))
        {
            var filePath = fv.Source;
            // If the source file is missing, nothing is copied, but base packing still runs.
            if (AuthFile.Exists(filePath))
            {
                var filePathDir = Path.GetDirectoryName(filePath);
                var treePathDir = Path.Combine(baseDir, GetTreePath());

                foreach (var file in GetLocalFiles(XDocument.Load(filePath)))
                {
                    // Only the file name of each LocalFile entry is used, so folders in the XML
                    // are ignored. For example, "img/icon.png" referenced from C:\dd\a.devdesc.xml
                    // is looked up as C:\dd\icon.png.
                    var localFileName = Path.GetFileName(file);
                    var localFilePath = Path.Combine(filePathDir, localFileName);
                    if (AuthFile.Exists(localFilePath))
                    {
                        // All local files land flat in this item's tree path folder under baseDir.
                        var copyTo = Path.Combine(treePathDir, localFileName);
                        FileUtils.CopyFile(localFilePath, copyTo);
                    }
                }
            }
        }

        // Base packing runs after the local files have been copied.
        base.PackContentToPackage(baseDir);
    }

    /// <inheritdoc />
    public override ICollection<IMessage> Check()
    {
        // Missing local files are appended to the base class's messages rather than replacing
        // them.
        var messages = base.Check();

        // check if all local files used in a device description are present
        if (this.GetProperty<FilePropertyValue>("Path", out var fv))
        {
            var filePath = fv.Source;

            if (AuthFile.Exists(filePath))
            {
                // A load or parse failure is not reported as a message. It is rethrown as an
                // InvalidOperationException naming the file and the inner message.
                try
                {
                    var filePathDir = Path.GetDirectoryName(filePath);

                    foreach (var file in GetLocalFiles(XDocument.Load(filePath)))
                    {
                        var localFileName = Path.GetFileName(file);
                        var localFilePath = Path.Combine(filePathDir, localFileName);
                        if (!AuthFile.Exists(localFilePath))
                        {
                            // One error is added per missing file, naming the file and the
                            // property's displayed Value.
                            messages.Add(new PackageDesignerMessage(
                                string.Format(Resources.Error_File0InDevDesc1DoesNotExist, localFileName, fv.Value),
                                Severity.Error));
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException(
                        string.Format(Resources.Error_SearchForFileInDevDesc, filePath, e.Message), e);
                }
            }
        }

        return messages;
    }

    /// <summary>
    /// Matches names by LocalName, so XML namespaces are ignored. The root must be
    /// DeviceDescription, and it needs at least one Files child, otherwise the result is empty.
    /// LocalFile values are then taken from anywhere under the root, and Distinct drops the repeats
    /// produced when several Files children exist.
    /// </summary>
    public static IEnumerable<string> GetLocalFiles(XDocument xml)
    {
        return (from elem in xml.Elements()
                where elem.Name.LocalName == "DeviceDescription"
                from files in elem.Elements()
                where files.Name.LocalName == "Files"
                from localFile in elem.Descendants()
                where localFile.Name.LocalName == "LocalFile"
                select localFile.Value)
            .Distinct();
    }

    #region Internal Members

    private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string? file)
    {
        // filterIndex preselects the devdesc.xml filter in the file dialog when one exists.
        var filter = DeviceDescriptionHandler.CreateFilter(out var filterIndex);
        yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_DeviceDescription, true,
            true, "Path", filter, file, dialogService, true, filterIndex);

        yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false,
            true, "Annotation");
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    private void FileSelectedCallback(FilePropertyValue propertyValue, string file, int filterIndex)
    {
        // A failed import clears the Path source. A successful conversion replaces the selection
        // with the first converted file. A direct devdesc.xml import returns an empty name, so the
        // chosen path stays.
        if (!_deviceDescriptionHandler.Import(file, filterIndex, out var renamedFile))
        {
            _ = this.GetProperty<FilePropertyValue>("Path", out var fpv);
            fpv!.Source = null;
            return;
        }

        if (!string.IsNullOrEmpty(renamedFile))
        {
            propertyValue.Source = renamedFile;
        }
    }

    /// <summary>
    /// Creates a sibling of the given type through the item provider, points its Path at the file
    /// and adds it to Parent, which must not be null.
    /// </summary>
    public void CreateAndAddToParent(ItemType type, string file)
    {
        var itemForSource = _itemProvider.CreatePackageDesignerItem(type, Parent);
        _ = itemForSource.GetProperty<FilePropertyValue>("Path", out var filevalue);
        filevalue!.Source = file;
        Parent!.AddChild(itemForSource);
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class DeviceDescriptionHandler
    {
        /// <summary>
        /// Maps each "description|pattern" pair to its factory and is shared by all instances.
        /// Because SortedList orders by key, the alphabetical key order defines the 1-based filter
        /// indices used by the dialog and by Import.
        /// </summary>
        private static readonly SortedList<string, IDeviceDescriptionConverterFactory> _converterFactories =
            new();
        private readonly DeviceDescriptionItem _deviceDescriptionItem;

        public DeviceDescriptionHandler(DeviceDescriptionItem item)
        {
            _deviceDescriptionItem = item;
        }

        /// <summary>
        /// Builds the list only while it is empty. Each factory's FileFilter is split on '|' into
        /// description/pattern pairs, so "A (*.a)|*.a|B (*.b)|*.b" yields two keys. An odd trailing
        /// element is dropped by the integer division.
        /// </summary>
        internal static string CreateFilter(out int filterIndex)
        {
            if (!_converterFactories.Any())
            {
                foreach (var factory in APEnvironment.CreateDeviceDescriptionConverterFactories())
                {
                    try
                    {
                        var filters = factory.FileFilter.Split(
                            new[]
                            {
                                '|'
                            });

                        for (var count = 0; count < filters.Length / 2; ++count)
                        {
                            _converterFactories.Add(filters[count * 2] + "|" + filters[(count * 2) + 1], factory);
                        }
                    }
                    catch
                    {
                        //do nothing
                    }
                }
            }

            // Defaults to the first filter. If several keys contain devdesc.xml, the last one in
            // sorted order wins.
            filterIndex = 1;

            var builder = new LStringBuilder();
            foreach (var converterFactory in _converterFactories)
            {
                if (converterFactory.Key.Contains("devdesc.xml"))
                {
                    filterIndex = _converterFactories.IndexOfKey(converterFactory.Key) + 1;
                }

                builder.Append(converterFactory.Key);

                builder.Append("|");
            }

            // Joins the keys as "k1|k2" by removing the trailing separator.
            return builder.ToString().Trim(
                new[]
                {
                    '|'
                });
        }

        internal bool Import(string file, int filterIndex, out string renamedFile)
        {
            // filterIndex is 1-based, so index 0 or a value past the list end throws.
            var converterFactory = _converterFactories.Values[filterIndex - 1];
            var converter = converterFactory.Create();
            var converter2 = converter as IDeviceDescriptionConverter2;
            var result = Import(file, converter, converterFactory, out renamedFile);
            // CleanUp is called only on converters implementing IDeviceDescriptionConverter2,
            // after the import has finished.
            converter2?.CleanUp();
            return result;
        }

        private bool Import(string file, IDeviceDescriptionConverter converter,
            IDeviceDescriptionConverterFactory factory, out string renamedFile)
        {
            renamedFile = string.Empty;
            var result = true;
            if (converter != null)
            {
                IProgressCallback callback = null;
                try
                {
                    // The case-insensitive suffix check skips conversion. Only the library prompt
                    // runs, and the callback is still null, so the finally block just resets the
                    // cursor.
                    if (file.ToLowerInvariant().EndsWith("devdesc.xml"))
                    {
                        AddRequiredLibs(file);
                        renamedFile = string.Empty;
                        return true;
                    }
#pragma warning disable IDE0068
                    if (converter == null)
                    {
                        converter = factory.Create();
                    }
#pragma warning restore IDE0068
                    // Conversion runs as a non-abortable lengthy operation, which the finally
                    // block finishes.
                    callback = APEnvironment.Engine.StartLengthyOperation();
                    callback.Abortable = false;
                    result = DoImport(file, converter, callback, out renamedFile);
                }
                finally
                {
                    // Finishes the operation and resets the wait cursor even when the import
                    // throws.
                    callback?.Finish();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false when the converter finds no device descriptions, which makes the caller
        /// clear the Path property. Otherwise each description i is written into its own random
        /// subfolder under the "PackageDesigner" temp folder. Its name is derived from the source,
        /// so "ctrl.xyz" becomes "ctrl-0.devdesc.xml", "ctrl-1.devdesc.xml" and so on. The source
        /// file is copied beside each output.
        /// </summary>
        private bool DoImport(string file, IDeviceDescriptionConverter converter, IProgressCallback callback,
         out string renamedFile)
        {
            renamedFile = string.Empty;

            using var stream = AuthFile.OpenRead(file);
            if (converter is IDeviceDescriptionConverter2 converter2)
            {
                converter2.Import(stream, file, NotificationHandler);
            }
            else
            {
                converter.Import(stream, file);
            }

            if (converter.DeviceDescriptionCount == 0)
            {
                renamedFile = string.Empty;
                return false;
            }

            callback.NextTask(
                Resources.ConvertingDeviceDescription, converter.DeviceDescriptionCount, "file");
            var directory = APEnvironment.Engine.TemporaryFileService.GetTempFolder("PackageDesigner");

            for (var i = 0; i < converter.DeviceDescriptionCount; i++)
            {
                var iStream = new ChunkedMemoryStream();
                converter.GetDeviceDescription(i, iStream);
                // Copies only the bytes written so far, up to Position, into a fresh stream for
                // saving.
                var newStream = new ChunkedMemoryStream(iStream.ToArray(), 0, (int)iStream.Position);
                var info = new FileInfo(file);
                var outputDirectory = Path.Combine(directory, Resources.DeviceDescriptionHandler_DoImport_Converted,
                    Path.GetRandomFileName());
                if (!Directory.Exists(outputDirectory))
                {
                    Directory.CreateDirectory(outputDirectory);
                }

                var outputFile = Path.Combine(outputDirectory,
                    info.Name.Replace(info.Extension, "-" + i + ".devdesc.xml"));

                callback.TaskProgress(Path.GetFileName(outputFile), 1);
                // Creates an empty file before the stream content is written to it.
                File.Create(outputFile).Dispose();
                newStream.SaveStreamToFile(outputFile);
                File.Copy(file, Path.Combine(outputDirectory, Path.GetFileName(file)));
                // Extracts the local files referenced by the new description into the same folder.
                CopyLocalFiles(outputFile);

                // Only the first description replaces the selection. The rest become new
                // DeviceDescription siblings.
                if (i > 0)
                {
                    _deviceDescriptionItem.CreateAndAddToParent(ItemType.DeviceDescription, outputFile);
                }
                else
                {
                    renamedFile = outputFile;
                }

                // The library prompt can appear once per converted description.
                AddRequiredLibs(outputFile);

                iStream.Close();
            }

            stream.Close();

            return true;
        }

        /// <summary>
        /// Imports the device into a temporary repository source to find its folder and copies that
        /// folder next to the file. It then deletes the copied device.xml and removes the device
        /// from the temporary source.
        /// </summary>
        internal static void CopyLocalFiles(string file)
        {
            using var temp = new TemporaryDeviceRepositorySource();
            var identification = APEnvironment.DeviceRepository.ImportDevice(file, temp);
            var path = temp.GetPath(identification);
            var directory = Path.GetDirectoryName(file);
            path.CopyFolder(directory!);
            var temporaryDeviceFile = Path.Combine(directory!, "device.xml");
            if (AuthFile.Exists(temporaryDeviceFile))
            {
                AuthFile.Delete(temporaryDeviceFile);
            }

            _ = APEnvironment.DeviceRepository.RemoveDevice(identification, temp);
        }

        /// <summary>
        /// Shows each converter notification as a warning, built from a resource format with the
        /// file name and the message.
        /// </summary>
        private static void NotificationHandler(object sender, DeviceConverterNotificationEventArgs e)
        {
            var format = APEnvironment.Engine.ResourceManager.GetString(typeof(Resources),
                "ImportDeviceDescriptionNotification");
            var message = string.Format(format!, e.FileName, e.Message);
            APEnvironment.MessageService.Warning(message, "PackageDesignerImportDeviceDescriptionNotification");
        }

        /// <summary>
        /// Libraries skipped during collection are listed as missing from the start. If any library
        /// is required, the user is asked with a "do not show again" option keyed
        /// "AddDevDescLibraries". On Yes, each library whose file exists becomes a Library sibling,
        /// and the rest are added to the missing list. The missing list is reported only after a
        /// Yes, so skipped libraries go unreported when nothing is required or the user declines.
        /// </summary>
        private void AddRequiredLibs(string deviceDescriptionFile)
        {
            var deviceDescription = APEnvironment.DeviceRepository.LoadDevice(deviceDescriptionFile);
            var missingLibs = new LStringBuilder();
            var requiredLibs =
                CollectRequiredLibs(deviceDescription.DeviceIdentification, out var skippedLibs);
            foreach (var lib in skippedLibs)
            {
                missingLibs.AppendLine(lib);
            }

            if (requiredLibs.Any())
            {
                var libraries = new LStringBuilder();
                foreach (var lib in requiredLibs)
                {
                    libraries.AppendLine(lib.DisplayName);
                }

                if (APEnvironment.MessageService.Prompt(
                    string.Format(Resources.AddLibrariesAutomatically, libraries),
                    PromptChoice.YesNo, PromptResult.Yes,
                    Resources.DoNotShowThisMessageAgain, "AddDevDescLibraries", "AddLibraries", null) ==
                    PromptResult.Yes)
                {
                    foreach (var lib in requiredLibs)
                    {
                        var filePath = APEnvironment.ManagedLibraryMgr.GetFilePath(lib);
                        if (AuthFile.Exists(filePath))
                        {
                            _deviceDescriptionItem.CreateAndAddToParent(ItemType.Library, filePath);
                        }
                        else
                        {
                            missingLibs.AppendLine(lib.DisplayName);
                        }
                    }

                    if (missingLibs.Length > 0)
                    {
                        APEnvironment.MessageService.Information(
                            string.Format(Resources.LibraryiesCouldNotBeAdded, missingLibs.ToString()),
                            "LibrariesCouldNotBeAdded");
                    }
                }
            }
        }

        /// <summary>
        /// Any exception yields an empty result. skippedLibs then keeps whatever was last assigned
        /// to it, starting from the empty list set first.
        /// </summary>
        internal static IEnumerable<_3S.ElreVia.LibManObject.IManagedLibrary> CollectRequiredLibs(IDeviceIdentification deviceIdentification, out IList<string> skippedLibs)
        {
            skippedLibs = new List<string>();

            try
            {
                var collector = new ReferencedLibraryCollector(deviceIdentification);
                return collector.Collect(out skippedLibs);
            }
            catch (Exception)
            {
                return Enumerable.Empty<_3S.ElreVia.LibManObject.IManagedLibrary>();
            }
        }
    }
    #endregion
}
