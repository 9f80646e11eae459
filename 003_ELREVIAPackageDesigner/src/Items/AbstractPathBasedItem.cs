using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items
{

    /// <summary>
    /// Base for items whose main property is a file or folder path named "Path"; handles its XML
    /// form, existence check, cloning and packing.
    /// </summary>
    public abstract class AbstractPathBasedItem : PackageDesignerItem
    {
        /// <summary>
        /// Protected constructor. To be called by a sub class only.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="itemProvider"></param>
        /// <param name="context"></param>
        /// <param name="itemValues"></param>
        /// <param name="messenger"></param>
        protected AbstractPathBasedItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IEnumerable<IPropertyValue> itemValues, IMessenger messenger)
            : base(parent, itemProvider, context, itemValues, messenger)
        {
            // Only a file path raises SourceChanged here; a folder-based subclass gets no NodeInfo
            // refresh from this hook.
            if (this.GetProperty("Path", out FilePropertyValue pathProp))
            {
                pathProp.SourceChanged += OnSourceChanged;
            }
        }
        /// <summary>
        /// Protected members
        /// </summary>
        protected bool _duringDeserialization = false;

        #region IPackageDesignerItem members

        /// <summary>
        /// Gets the combined path of the item below the root node.
        /// </summary>
        /// <returns></returns>
        public override string GetTreePath()
        {
            return this.GetNumberedTreePath();
        }

        /// <summary>
        /// Serialize to XML
        /// </summary>
        /// <param name="parent"></param>
        public override void Serialize(XContainer parent)
        {
            var xml = parent.AddElement(this.SerializationName);
            foreach (var prop in this.PropertyValues)
            {
                if (prop.SerializationName == "Path")
                {
                    // A Path that cannot be serialized is skipped entirely rather than written
                    // empty.
                    if (!prop.CanSerialize())
                        continue;
                    // Path is written as tree path plus item name, so the saved value points into
                    // the package layout, not at the source on disk.
                    var pathProp = prop as PathBasedPropertyValue;
                    if (pathProp != null)
                        xml.AddElement(pathProp.SerializationName, Path.Combine(GetTreePath(), pathProp.ItemName));
                }
                else
                {
                    prop.Serialize(xml);
                }
            }
        }

        /// <summary>
        /// Deserialize from XML
        /// </summary>
        /// <param name="element"></param>
        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != this.SerializationName)
                return;
            PackageDesignerItem.CheckAllowedChildElements(element, AllowedChildNodes);
            try
            {
                // Set during loading so that subclasses can ignore source changes caused by
                // reading the file rather than by the user; reset in finally even when loading
                // throws.
                _duringDeserialization = true;
                DeserializeProperties(element);
                // Path is optional here, so an element without it loads without error; rooted
                // paths keep the source set by the property itself.
                if (this.GetOptionalProperty("Path", out PathBasedPropertyValue pathProp)
                    && !Path.IsPathRooted(pathProp.Value))
                {
                    // If the working directory does not exist the relative source stays
                    // unresolved, and Check will then report the file as missing.
                    if (Directory.Exists(_context.WorkingDirectory))
                    {
                        // if path is relative, set the source to the working directory
                        var source = Path.Combine(_context.WorkingDirectory, pathProp.Value);
                        pathProp.Source = source;
                    }
                }
            }
            finally
            {
                _duringDeserialization = false;
            }
        }

        /// <summary>
        /// Check the object for errors
        /// </summary>
        /// <returns>The found error messages</returns>
        public override ICollection<_3S.ElreVia.Core.Messages.IMessage> Check()
        {
            var messages = base.Check();
            if (this.GetProperty("Path", out PathBasedPropertyValue pathProp)
                && !String.IsNullOrEmpty(pathProp.Value))
            {
                // Only non-empty paths are checked; an empty Path produces no existence error
                // here.
                if ((pathProp is FilePropertyValue) && !_3S.ElreVia.Utilities.AuthFile.Exists(pathProp.Source))
                {
                    // file must exist
                    messages.Add(new PackageDesignerMessage(String.Format(Resources.Error_File0DoesNotExist, pathProp.Source),
                        _3S.ElreVia.Core.Messages.Severity.Error));
                }
                else if ((pathProp is FolderPropertyValue) && !Directory.Exists(pathProp.Source))
                {
                    // directory must exist
                    messages.Add(new PackageDesignerMessage(String.Format(Resources.Error_Directory0DoesNotExist, pathProp.Source),
                        _3S.ElreVia.Core.Messages.Severity.Error));
                }
            }
            return messages;
        }

        /// <summary>
        /// Clone the item with all its children.
        /// </summary>
        /// <returns></returns>
        public override IPackageDesignerItem Clone()
        {
            var result = base.Clone();
            // Copies only the source location; the clone's own Path value already follows from its
            // position in the tree.
            CloneFileProperty(result);
            return result;
        }
        #endregion

        /// <summary>
        /// Copy the referenced file to the package temp directory
        /// </summary>
        /// <param name="rootDir">Name of the temp directory</param>
        /// <param name="serializationName">Use specified property, deafult is Path.</param>
        protected void PackFileToPackage(string rootDir, string serializationName = null)
        {
            if (this.GetProperty(serializationName ?? "Path", out FilePropertyValue pathProp))
                pathProp.PackContentToPackage(rootDir);
        }

        /// <summary>
        /// Copy the directory (and content) to the package temp directory
        /// </summary>
        /// <param name="rootDir">Name of the temp directory</param>
        /// <param name="serializationName">Use specified property, deafult is Path.</param>
        protected void PackFolderToPackage(string rootDir, string serializationName = null)
        {
            if (this.GetProperty(serializationName ?? "Path", out FolderPropertyValue pathProp))
                pathProp.PackContentToPackage(rootDir);
        }

        /// <summary>
        /// Clone the source property value to the target item. 
        /// This changes the target value only if the target source is no existing file or folder.
        /// </summary>
        /// <param name="clone"></param>
        /// <param name="serializationName">Use specified property, deafult is Path.</param>
        protected internal void CloneFileProperty(IPackageDesignerItem clone, string serializationName = null)
        {
            // source only! Paths will automatically reference package folder.

            serializationName = serializationName ?? "Path";
            // The target source is kept when it exists, as in an opened package, where it lies
            // under the extraction folder.
            if (this.GetProperty(serializationName, out PathBasedPropertyValue sourceProp)
                && clone.GetProperty(serializationName, out PathBasedPropertyValue targetProp)
                && !_3S.ElreVia.Utilities.AuthFile.Exists(targetProp.Source) && !Directory.Exists(targetProp.Source))
            {
                targetProp.Source = sourceProp.Source;
            }
        }

        /// <summary>
        /// Called when the source of the path property changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSourceChanged(object sender, PropertyValueChangedEventArgs e)
        {
            OnPropertyChanged("NodeInfo");
        }

        public override string NodeInfo => this.GetPropertyValue("Path");

        /// <summary>
        /// Subclasses override this to accept their own extra XML child elements; the base allows
        /// only Path and Annotation.
        /// </summary>
        protected virtual HashSet<string> AllowedChildNodes => s_allowedChildNodes;
        static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
        {
            "Path", "Annotation"
        };
    }
}
