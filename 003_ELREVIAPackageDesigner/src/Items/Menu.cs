/*
 * Defines three command-related package items: adding a command to a menu, adding a command to a
 * toolbar, and assigning a keyboard shortcut to a command. Each item builds its property list in a
 * static GetValues. Each one refreshes its NodeInfo display text when its annotation or shortcut
 * property changes, and reads and writes one XML element named by SerializationName. The menu item
 * also keeps a plain InsertionPath text outside its property list. It mirrors position changes
 * from InsertionPath2 into its own InsertionPosition property, and its check accepts exactly one
 * of the two path forms.
 */
namespace ELREVIA.PackageDesigner.Items
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Linq;
    using Shortcut = System.Windows.Forms.Shortcut;
    using _3S.ElreVia.Core.Messages;
    using CommunityToolkit.Mvvm.Messaging;
    using DesignerProperties;
    using Properties;

    public sealed class AddMenuCommandItem : PackageDesignerItem
    {
        // fields for synchronisation and validation
        private readonly TextPropertyValue _insertionPath1Property = new TextPropertyValue(Resources.InsertionPath, null, false, true, "InsertionPath");


        public override string DisplayName => Resources.AddMenuCommandItemName;

        public override string SerializationName => "AddMenuCommand";

        public override ItemType ItemType => ItemType.AddMenuCommand;

        public override System.Version RequiredInstallerVersion => VersionUtils.PackageManager3410;

        public override string NodeInfo => this.GetPropertyValue("Annotation");
        
        public AddMenuCommandItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IMessenger messenger) 
            : base(parent, itemProvider, context, GetValues(localization), messenger)
        {
            // synchronisation between InsertionPath and InsertionPosition
            var path2 = this.Property<InsertionPath2Property>("InsertionPath2");
            // Subscribes only to InsertionPath2; changes made directly to the InsertionPosition
            // property are not mirrored back.
            path2.PropertyChanged += HandlePropertyOfInsertionPath2Changed;
            if (this.GetProperty<TextPropertyValue>("Annotation", out var annotationProp))
            {
                // Raises a NodeInfo change on every annotation property notification, whatever its
                // PropertyName, so the tree label follows the annotation text.
                annotationProp.PropertyChanged += (s, e) => OnPropertyChanged(nameof(NodeInfo));
            }
        }

        /// <summary>
        /// Runs when InsertionPath2 is given a different CommandInsertionPosition object. It copies
        /// that object's Where and Command data into this item's InsertionPosition property and
        /// clears the plain path. It then points InsertionPath2 back at the item's own property, so
        /// both properties share the object that Serialize writes.
        /// </summary>
        private void HandlePropertyOfInsertionPath2Changed(object sender, PropertyChangedEventArgs e)
        {
            if (sender is InsertionPath2Property path && e.PropertyName == nameof(path.CommandInsertionPosition))
            {
                InsertionPositionProperty pos = path.CommandInsertionPosition;
                var posProp = this.Property<InsertionPositionProperty>("InsertionPosition");
                // A null position is ignored, which leaves both the plain path and the current
                // position unchanged.
                if (pos != null)
                {
                    _insertionPath1Property.Value = null;
                    posProp.WhereProperty.Data = pos.WhereProperty.Data;
                    posProp.CommandProperty.Data = pos.CommandProperty.Data;
                    path.CommandInsertionPosition = posProp;
                }
            }
        }

        public override void Deserialize(XElement element)
        {
            // A null element or one with another name is skipped, and the item keeps its current
            // values.
            if (element == null || element.Name != SerializationName)
            {
                return;
            }
            DeserializeProperties(element);
            // The plain path is outside the property list, so it is read separately after the
            // listed properties.
            _insertionPath1Property.Deserialize(element);
        }

        /// <summary>
        /// Writes each property explicitly so that the plain InsertionPath, which is not in the
        /// property list, is placed second. The resulting order is Command, InsertionPath,
        /// InsertionPath2, InsertionPosition, BeginGroup, Annotation.
        /// </summary>
        public override void Serialize(XContainer parent)
        {
            XElement element = parent.AddElement(SerializationName);
            this.Property<CommandProperty>("Command").Serialize(element);
            _insertionPath1Property.Serialize(element);
            this.Property<InsertionPath2Property>("InsertionPath2").Serialize(element);
            this.Property<InsertionPositionProperty>("InsertionPosition").Serialize(element);
            this.Property<BooleanPropertyValue>("BeginGroup").Serialize(element);
            this.Property<TextPropertyValue>("Annotation").Serialize(element);
        }

        public override ICollection<IMessage> Check()
        {
            var messages = base.Check();
            // The check asks that exactly one of plain path and InsertionPath2 children be given.
            bool insertionPath1Exists = !string.IsNullOrEmpty(_insertionPath1Property.Value);
            bool insertionPath2Exists = this.GetProperty("InsertionPath2", out InsertionPath2Property insertionPath2Property) && insertionPath2Property.Children.Count > 0;
            // The equality test catches both failures. Path text "Tools" together with one
            // InsertionPath2 child makes both flags true, and an empty text with no children makes
            // both false. Either case adds the error.
            if (insertionPath1Exists == insertionPath2Exists) 
            {
                messages.Add(new PackageDesignerMessage(Resources.Error_InsertionPathMustBeSpecified, Severity.Error));
            }
            return messages;
        }

        private static IEnumerable<IPropertyValue> GetValues(IPackageLocalization localization) 
        {
            yield return new CommandProperty(Resources.Command, Resources.Desc_Command_Menu, true, true, "Command");
            // One InsertionPositionProperty instance is created first, so that InsertionPath2 and
            // the yielded InsertionPosition property refer to the same object from the start.
            var insertionPositionProp = new InsertionPositionProperty(Resources.Desc_InsertionPosition_Menu, localization);
            yield return new InsertionPath2Property(Resources.Desc_InsertionPath2_Menu, localization) {CommandInsertionPosition = insertionPositionProp};
            yield return insertionPositionProp;
            yield return new BooleanPropertyValue(Resources.BeginGroup, Resources.Desc_BeginGroup_Menu, false, true, "BeginGroup");
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
        }
    }

    public sealed class AddToolbarCommandItem : PackageDesignerItem
    {
        public override string DisplayName => Resources.AddToolbarCommandItemName;

        public override string SerializationName => "AddToolbarCommand";

        public override ItemType ItemType => ItemType.AddToolbarCommand;

        public override string NodeInfo => this.GetPropertyValue("Annotation");

        public AddToolbarCommandItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IMessenger messenger) 
            : base(parent, itemProvider, context, GetValues(localization), messenger)
        {
            // As with the menu item, any notification from the annotation property refreshes the
            // NodeInfo label.
            if(this.GetProperty("Annotation", out TextPropertyValue annotationProp))
            {
                annotationProp.PropertyChanged += (s, e) => OnPropertyChanged(nameof(NodeInfo));
            }
        }

        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
            {
                return;
            }
            DeserializeProperties(element);
        }

        public override void Serialize(XContainer parent)
        {
            XElement element = parent.AddElement(SerializationName);
            SerializeProperties(element);
        }

        private static IEnumerable<IPropertyValue> GetValues(IPackageLocalization localization)
        {
            yield return new CommandProperty(Resources.Command, Resources.Desc_Command_Toolbar, true, true, "Command");
            // The toolbar item keeps its insertion path as a localizable property inside the list,
            // so SerializeProperties alone covers every value.
            yield return new LocalizableStringProperty(Resources.InsertionPath, Resources.Desc_InsertionPath_ToolbarCommand, true, true, 
                                                        "InsertionPath", localization);
            yield return new InsertionPositionProperty(Resources.Desc_InsertionPosition_Toolbar, localization);
            yield return new BooleanPropertyValue(Resources.BeginGroup, Resources.Desc_BeginGroup_Toolbar, false, true, "BeginGroup");
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
        }
    }

    public sealed class AssignShortcutItem : PackageDesignerItem
    {
        public override string DisplayName => Resources.AssignShortcutItemName;

        public override string SerializationName => "AssignShortcut";

        public override ItemType ItemType => ItemType.AssignShortcut;

        /// <summary>
        /// The tree label shows the currently assigned shortcut, and the constructor keeps it
        /// refreshed.
        /// </summary>
        public override string NodeInfo => this.GetPropertyValue("Shortcut");
        
        public AssignShortcutItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger) 
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
            if(this.GetProperty("Shortcut", out EnumProperty<Shortcut> shortcutProperty))
            {
                shortcutProperty.PropertyChanged += (s, e) => OnPropertyChanged(nameof(NodeInfo));
            }
        }

        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
            {
                return;
            }
            DeserializeProperties(element);
        }

        public override void Serialize(XContainer parent)
        {
            XElement element = parent.AddElement(SerializationName);
            SerializeProperties(element);
        }

        private static IEnumerable<IPropertyValue> GetValues()
        {
            yield return new CommandProperty(Resources.Command, Resources.Desc_Command_Shortcut, true, true, "Command");
            // The shortcut values come from the Windows Forms Shortcut enumeration, and the preset
            // value is Shortcut.None.
            yield return new EnumProperty<Shortcut>(Resources.Shortcut, Resources.Desc_Shortcut, true, true, 
                                            "Shortcut", Shortcut.None);
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
        }
    }
}
