using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using System;
using System.Collections.Generic;
using System.IO;

namespace ELREVIA.PackageDesigner.Items
{
    /// <summary>
    /// A single file added to a component.
    /// </summary>
    public sealed class FileItem : AbstractPathBasedItem, IItemWithIdProperty
    {
        /// <summary>
        /// The display name of the item
        /// </summary>
        public override string DisplayName => Resources.FileItemName;

        /// <summary>
        /// The unique item type of the item
        /// </summary>
        public override ItemType ItemType => ItemType.File;

        /// <summary>
        /// A unique serialization name, this node will be child of an XML node.
        /// </summary>
        public override string SerializationName => "File";

        /// <summary>
        /// Gets or sets the id of the item.
        /// </summary>
        public int? Id
        {
            get
            {
                return this.GetProperty("Id", out IdProperty prop) ? prop.Data : null;
            }
            set
            {
                if (this.GetProperty("Id", out IdProperty prop))
                {
                    prop.Data = value;
                }
            }
        }

        /// <summary>
        /// Creates a file item.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="itemProvider"></param>
        /// <param name="packageContext"></param>
        /// <param name="dialogService"></param>
        /// <param name="messenger"></param>
        public FileItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext packageContext, 
            IDialogService dialogService, IMessenger messenger)
            : base(parent, itemProvider, packageContext, GetValues(packageContext.NewId(), dialogService), messenger)
        {
        }

        /// <summary>
        /// Copy the referenced file to the package temp directory
        /// </summary>
        /// <param name="baseDir"></param>
        public override void PackContentToPackage(string baseDir)
        {
            // apply installer version if there are files in the x64 folder
            if (HasX64File(out string path))
            {
                Messenger.Send(new RequiredInstallerVersionMessage(new Version(Constants.MinVersionForX64Support))
                {
                    VersionMatches = (Version v) =>
                    {
                        // Re-checked at pack time because the file may have been removed since
                        // HasX64File ran.
                        if (_3S.ElreVia.Utilities.AuthFile.Exists(path))
                        {
                            // add file to x64 folder
                            var relativePath = Path.Combine(GetTreePath(), "x64", Path.GetFileName(path));
                            var targetPath = Path.Combine(baseDir, relativePath);
                            FileUtils.CopyFile(path, targetPath);
                        }
                    }
                });

            }
            base.PackContentToPackage(baseDir);
        }

        /// <summary>
        /// Check the object for errors
        /// </summary>
        /// <returns>The found error messages</returns>
        public override ICollection<IMessage> Check()
        {
            var messages = base.Check();
            // Yes and No need no version; every TargetVersion option requires a parseable version
            // string.
            if (this.GetOptionalProperty("Overwrite", out ExpandablePropertyValue prop)
                    && prop.GetChildValue(Resources.Option, out string value)
                    && value != "Yes" && value != "No")
            {
                // A missing or unparseable version gives the same error.
                if ((!prop.GetChildValue(Resources.Version, out string verStr)) || !Version.TryParse(verStr, out Version ver))
                    messages.Add(new PackageDesignerMessage(Resources.Error_OverwriteVersionMustBeSet,
                        Severity.Error));
            }
            return messages;
        }

        private static IList<IPropertyValue> GetValues(int id, IDialogService dialogService)
        {
            var items = new List<IPropertyValue>
                {
                    new TextPropertyValue(Resources.TargetFolder, Resources.TargetFolderDescription, true, true, "TargetFolder"),
                    new FilePropertyValue(Resources.PathName, Resources.Desc_Path_File, true, true, "Path", dialogService, true),
                    new BooleanPropertyValue(Resources.IgnoreArchiveFolder, Resources.IgnoreArchiveFolderDescription_File, false, true, "IgnoreArchiveFolder", true),
                    new ExpandablePropertyValue(Resources.Overwrite, Resources.OverwriteDescription_File, false, true, "Overwrite")
                    {
                        new SelectionPropertyValue(Resources.Option, Resources.Overwrite_OptionDescription, true, true, "Option", "Yes" )
                        {"Yes", "No", "TargetVersionSmaller", "TargetVersionEqual", "TargetVersionGreater", "TargetVersionSmallerOrEqual","TargetVersionGreaterOrEqual"},
                        new TextPropertyValue(Resources.Version, Resources.Overwrite_VersionDescription, false, true, "Version")
                    },
                    new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
                    new IdProperty(Resources.Desc_Id_File) { Data = id }
                };
            return items;
        }

        /// <summary>
        /// Called when Source property is being changed. 
        /// Checks if the source file is from the x64 folder, then raise the required installer version if necessary
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnSourceChanged(object sender, PropertyValueChangedEventArgs e)
        {
            base.OnSourceChanged(sender, e);
            // if the source file has a x64 subfolder
            if (!_duringDeserialization && sender is FilePropertyValue && HasX64File(out string _))
            {
                Messenger.Send(new RequiredInstallerVersionMessage(new Version(Constants.MinVersionForX64Support))
                {
                    VersionTooLow = (Version v) => ((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(Resources.RaiseRequiredInstallerVersionForX64Folder_File,
                               PromptChoice.OKCancel, PromptResult.Cancel, Resources.DoNotShowThisMessageAgain,
                               "RIV_X64FolderPrompt_File", "RIV_X64FolderPrompt_File_Key") == PromptResult.Cancel,
                });
            }
        }

        /// <summary>
        /// True only when both the source file and a file of the same name in a sibling x64 folder
        /// exist; x64Path is null otherwise.
        /// </summary>
        private bool HasX64File(out string x64Path)
        {
            x64Path = null;
            if (this.GetProperty("Path", out FilePropertyValue pathProp))
            {
                var source = pathProp.Source;
                if (!_3S.ElreVia.Utilities.AuthFile.Exists(source))
                    return false;
                // GetDirectoryName returns null for a root path, and Path.Combine then throws.
                var dir = Path.Combine(Path.GetDirectoryName(source), "x64");
                if (!Directory.Exists(dir))
                    return false;
                var path = Path.Combine(dir, Path.GetFileName(source));
                if (_3S.ElreVia.Utilities.AuthFile.Exists(path))
                {
                    x64Path = path;
                    return true;
                }
            }
            return false;
        }

        static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
        {
            "TargetFolder", "Path", "IgnoreArchiveFolder", 
            "Overwrite", "Annotation", "Id"
        };
        /// <summary>
        /// Id is listed here because file items store it in XML, which the base list does not
        /// allow.
        /// </summary>
        protected override HashSet<string> AllowedChildNodes => s_allowedChildNodes;
    }
}
