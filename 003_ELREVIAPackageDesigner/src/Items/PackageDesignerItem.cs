using ELREVIA.PackageDesigner;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;

namespace ELREVIA.PackageDesigner.Items
{
	/// <summary>
	/// Tree node of a package: holds child items and property values, and keeps the activation
	/// state of its children in step with its own.
	/// </summary>
	public abstract class PackageDesignerItem : ObservableRecipient, IPackageDesignerItem
	{
		#region Fields

		private readonly ReadOnlyObservableCollection<IPackageDesignerItem> _childrenReadOnly;
		private readonly Lazy<ICollection<IVisualCommand>> _contextMenuItems;
		protected readonly ObservableCollection<IPackageDesignerItem> _children;

		protected readonly IItemProvider _itemProvider;
		protected readonly IPackageContext _context;
		private IPackageDesignerItem _parent;
		private bool _isSelected;
		private bool _isExpanded;

		#endregion

		#region Constructor

		/// <summary>
		/// A null itemValues gives an empty property list. The context menu is only built on first
		/// read of ContextMenuItems.
		/// </summary>
		protected PackageDesignerItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IEnumerable<IPropertyValue> itemValues, IMessenger messenger)
			: base(messenger)
		{
			_itemProvider = itemProvider;
			_children = new ObservableCollection<IPackageDesignerItem>();
			_childrenReadOnly = new ReadOnlyObservableCollection<IPackageDesignerItem>(_children);
			_context = context;
			Parent = parent;
			PropertyValues = new ObservableCollection<IPropertyValue>(itemValues ?? []);

			// Properties which has a parent item, have to be notified about that parent
			foreach (var itemValue in PropertyValues)
				if (itemValue is IPropertyValueWithParentItem parentPropertyValue)
					parentPropertyValue.ParentItem = this;

			// Lazy is used to avoid reference "this" in a base constructor
			_contextMenuItems = new Lazy<ICollection<IVisualCommand>>(() => GetContextMenuItems());
		}

		#endregion

		#region IHierarchyItem

		public virtual string DisplayName => SerializationName;
		public abstract string SerializationName { get; }
		public virtual bool IsSerializable => true;
		public virtual Version RequiredInstallerVersion => VersionUtils.PackageManagerMinimum;
		public IPackageDesignerItem Parent
		{
			get => _parent;
			set
			{
				SetProperty(ref _parent, value);
			}
		}
		public ReadOnlyObservableCollection<IPackageDesignerItem> Children => _childrenReadOnly;
		public IReadOnlyList<IPropertyValue> PropertyValues { get; private set; }
		public ICollection<IVisualCommand> ContextMenuItems => _contextMenuItems.Value;
		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}
		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				SetProperty(ref _isExpanded, value);
				// Expanding walks up through every ancestor so the item becomes visible.
				// Collapsing never propagates.
				if (_isExpanded && Parent != null)
					Parent.IsExpanded = _isExpanded;
			}
		}
		public abstract ItemType ItemType { get; }
		public virtual string NodeInfo => null;
		public virtual string IconPath => null;
		public string ExtractionPath => _context?.WorkingDirectory;
		public virtual Cardinality AllowedChildCount(ItemType itemType) => Cardinality.Zero;
		public abstract void Serialize(XContainer parent);
		public abstract void Deserialize(XElement element);

		/// <summary>
		/// Appends at the end. Index equals Count, which Insert accepts.
		/// </summary>
		public void AddChild(IPackageDesignerItem item)
			=> InsertChild(_children.Count, item);
		/// <summary>
		/// Does nothing when CanAddChild refuses the item. Order: detach from the old parent, place
		/// in _children, set Parent, activate, then refresh the add commands.
		/// </summary>
		public virtual void InsertChild(int index, IPackageDesignerItem item)
		{
			if (!this.CanAddChild(item))
				return;

			// warn/inform user if installer version too low
			if (item.RequiredInstallerVersion is not null)
				Messenger.Send(new RequiredInstallerVersionMessage(item, true));

			var oldParent = item.Parent;
			// Removing from the old parent first clears its Parent and deactivates it. The item is
			// reactivated further down.
			if (oldParent != this && oldParent != null)
				oldParent.RemoveChild(item);

			// A child already here is moved, not inserted twice. Move only accepts existing
			// positions, so the index is clamped: with 3 children, AddChild passes 3 and the item
			// moves to 2. A new item at an index outside 0..Count makes Insert throw.
			if (oldParent == this && _children.Contains(item))
				_children.Move(_children.IndexOf(item), Math.Min(index, _children.Count - 1));
			else
				_children.Insert(index, item);

			if (item.Parent != this)
				item.Parent = this;

			// Activate item if its parent is active
			if (item is ObservableRecipient recipient && IsActive)
				recipient.IsActive = true;

			// Child counts feed AllowedChildCount, so the add commands must re-evaluate
			// CanExecute.
			UpdateContextMenuCommands();
		}

		public virtual void RemoveChild(IPackageDesignerItem item)
		{
			if (_children.Remove(item))
			{
				if (item.Parent == this)
					item.Parent = null;

				// Deactivate item if its parent isn't active anymore
				if (item is ObservableRecipient recipient)
					recipient.IsActive = false;

				UpdateContextMenuCommands();
			}
		}

		public virtual void PackContentToPackage(string baseDir)
		{
			foreach (var childItem in Children)
				childItem.PackContentToPackage(baseDir);

			foreach (var value in PropertyValues)
				value.PackContentToPackage(baseDir);
		}

		/// <summary>
		/// A required empty value reports only the empty-value message, and its own Check is
		/// skipped. Messages from value checks get this item as source. Children are checked
		/// recursively.
		/// </summary>
		public virtual ICollection<IMessage> Check()
		{
			var messages = new Collection<IMessage>();
			foreach (var propertyValue in PropertyValues)
			{
				if (propertyValue.IsRequiredAndEmpty())
					messages.Add(PackageDesignerMessage.RequiredPropertyIsEmptyMessage(propertyValue.Name, DisplayName));
				else
					messages.AddRange(propertyValue.Check().Select(m =>
					{
						// Add source to the message to be able to navigate
						if (m is PackageDesignerMessage packageMessage)
							packageMessage.SetSource(this);
						return m;
					}));
			}
			foreach (var child in Children)
				messages.AddRange(child.Check());

			return messages;
		}

		/// <summary>
		/// Copies by writing to XML and reading back, so only serialized state survives. Throws
		/// when IsSerializable is false. The clone gets the same Parent but is not added to its
		/// children.
		/// </summary>
		public virtual IPackageDesignerItem Clone()
		{
			if (!IsSerializable)
				throw new InvalidOperationException("Item of type " + GetType().Name + " is not serializable.");

			var doc = new XDocument();
			Serialize(doc);

			var clone = _itemProvider.CreatePackageDesignerItem(ItemType, Parent);
			// Keeps the Id given to the fresh item, because Deserialize overwrites it with the
			// source's Id. Otherwise the copy would share the source's Id.
			var id = (clone as IItemWithIdProperty)?.Id;
			clone.Deserialize(doc.Element(clone.SerializationName));

			if (id is not null)
				((IItemWithIdProperty)clone).Id = id;

			// Assign new Ids to all nested items
			foreach (var item in clone.Children.OfType<IItemWithIdProperty>().Traverse(c => c.Children.OfType<IItemWithIdProperty>()))
				item.Id = ((PackageDesignerItem)clone)._context.NewId();

			CloneNestedFileProperties(this, clone);
			return clone;
		}

		/// <summary>
		/// Each nested path-based item of the clone takes the source of the item it was copied from. Children are
		/// paired by type and position, as serializing keeps their order within a type.
		/// </summary>
		private static void CloneNestedFileProperties(IPackageDesignerItem source, IPackageDesignerItem clone)
		{
			foreach (var group in source.Children.GroupBy(c => c.ItemType))
				foreach (var (original, copy) in group.Zip(clone.Children.Where(c => c.ItemType == group.Key), (o, c) => (o, c)))
				{
					(original as AbstractPathBasedItem)?.CloneFileProperty(copy);
					CloneNestedFileProperties(original, copy);
				}
		}

		public virtual string GetTreePath()
			=> this.GetDefaultTreePath();

		#endregion

		#region Protected methods

		/// <summary>
		/// Activation cascades down the whole subtree before the base registers this item.
		/// </summary>
		protected override void OnActivated()
		{
			// Activate all children when this item is activated
			foreach (var item in Children.OfType<ObservableRecipient>())
				item.IsActive = true;

			base.OnActivated();
		}
		protected override void OnDeactivated()
		{
			foreach (var item in Children.OfType<ObservableRecipient>())
				item.IsActive = false;

			base.OnDeactivated();
		}

		protected void SerializeProperties(XContainer parent)
		{
			foreach (IPropertyValue propertyValue in PropertyValues)
				propertyValue.Serialize(parent);
		}

		protected void SerializeItems(XContainer parent, IEnumerable<IPackageDesignerItem> items)
		{
			if (parent == null || items == null)
				return;

			foreach (var item in items)
				item.Serialize(parent);
		}

		/// <summary>
		/// A null parent does nothing. With allowedChildNodes set, unknown non-empty children throw
		/// SerializationException. serializationName limits reading to children of that name.
		/// </summary>
		protected void DeserializeItems(XElement parent, ICollection<string> allowedChildNodes, string serializationName = null)
		{
			if (parent == null)
				return;

			if (allowedChildNodes != null)
				CheckAllowedChildElements(parent, allowedChildNodes);

			var children = serializationName == null ? parent.Elements() : parent.Elements(serializationName);
			foreach (var childElement in children)
			{
				// Create item
				var item = _itemProvider.CreatePackageDesignerItem(childElement.Name.LocalName, this);

				// Fill item
				item.Deserialize(childElement);

				// Add item to children
				AddChild(item);
			}
		}

		protected void DeserializeProperties(XElement parent)
		{
			foreach (var value in PropertyValues)
				value.Deserialize(parent);
		}

		/// <summary>
		/// Only Error and FatalError messages throw, joined by newlines. Warnings pass.
		/// </summary>
		protected void Verify()
		{
			var messageDetail = Check().Where(m => m.Severity == Severity.Error || m.Severity == Severity.FatalError).Select(m => m.Text);
			if (messageDetail.Any())
				throw new SerializationException(string.Join(Environment.NewLine, messageDetail));
		}

		/// <summary>
		/// Get context menu items. This function is called when <see cref="ContextMenuItems"/> property is called for first time.
		/// Items are calculated only one time, so if allowed children are modified, context menu needs to be updated via <see cref="UpdateContextMenuCommands"/> function.
		/// </summary>
		/// <returns>Returns collection of context menu (when right clicked on the item).</returns>
		private ICollection<IVisualCommand> GetContextMenuItems()
		{
			var items = EnumExtensions.GetAllItems<ItemType>()
				.Select(itemType => new { itemType, cardinality = AllowedChildCount(itemType) })
				.Where(c => c.cardinality != Cardinality.Zero && c.cardinality != Cardinality.One) // Exclude not allowed and default objects
				.Select(c => new AddContextMenuItem(_itemProvider.GetStandardName(c.itemType), _itemProvider.GetIcon(c.itemType), _itemProvider, this, c.itemType));

			return new List<IVisualCommand>(items);
		}

		/// <summary>
		/// Update context menu. Used when <see cref="AllowedChildCount(ItemType)"/> has changed.
		/// </summary>
		private void UpdateContextMenuCommands()
		{
			// A menu that was never built has no commands to notify. It is built fresh, with
			// current state, on first read.
			if (_contextMenuItems.IsValueCreated)
				foreach (var item in _contextMenuItems.Value)
					(item.Command as RelayCommand)?.NotifyCanExecuteChanged();
		}

		/// <summary>
		/// Check if item has any child which is not in <paramref name="allowedElements"/>.
		/// <para>Throws SerializationException if there's an unknown child. This prevents to open file, which could be corrupted and editing it would corrupt the file.</para>
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="allowedElements"></param>
		protected static void CheckAllowedChildElements(XElement parent, ICollection<string> allowedElements)
		{
			// Self-closing elements without attributes, such as <X/>, are tolerated. <X></X>
			// counts as non-empty. The error path reads, for example, "<Package><ProfileChange>".
			var unknownElements = parent.Elements().Where(e => !allowedElements.Contains(e.Name.LocalName) && IsNotEmptyElement(e)).Select(e => e.Name.LocalName);
			if (unknownElements.Any())
				throw new SerializationException(string.Format(Resources.Error_UnhandledChildNodes, string.Join("", parent.AncestorsAndSelf().Reverse().Select(e => "<" + e.Name.LocalName + ">")), string.Join(", ", unknownElements.Select(n => "<" + n + ">"))));
		}

		/// <summary>
		/// Check if item has any attributes which is not in <paramref name="allowedAttributes"/>.
		/// <para>Throws SerializationException if there's an unknown attribute.</para>
		/// </summary>
		/// <param name="element"></param>
		/// <param name="allowedAttributes"></param>
		protected static void CheckAllowedAttributes(XElement element, ICollection<string> allowedAttributes)
		{
			var unknownAttributes = element.Attributes().Where(e => !allowedAttributes.Contains(e.Name.LocalName)).Select(e => e.Name.LocalName);
			if (unknownAttributes.Any())
				throw new SerializationException(string.Format(Resources.Error_UnhandledAttributes, string.Join("", element.AncestorsAndSelf().Reverse().Select(e => "<" + e.Name.LocalName + ">")), string.Join(", ", unknownAttributes.Select(n => "<" + n + ">"))));
		}

		private static bool IsNotEmptyElement(XElement element)
			=> element.HasElements || element.HasAttributes || !element.IsEmpty;

		/// <summary>
		/// Extract node names from property values which has set value
		/// </summary>
		/// <param name="propertyValues"></param>
		/// <returns></returns>
		protected static ICollection<string> ExtractNodeNames(IEnumerable<IPropertyValue> propertyValues)
			=> propertyValues.Where(p => p.IsSerializable && !string.IsNullOrEmpty(p.SerializationName)).Select(p => p.SerializationName).ToArray();

		/// <summary>
		/// Add property change handler for a property value.
		/// </summary>
		/// <param name="serializationName">Serialization name of property name</param>
		/// <param name="handler">Handler or route back to the item -> OnPropertyChanged("NodeInfo")</param>
		protected void AddPropertyChanged(string serializationName, PropertyChangedEventHandler handler = null)
		{
			if (this.GetProperty<DesignerProperties.PropertyValue>(serializationName, out var propertyValue))
			{
				if (handler is null)
					propertyValue.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
				else
					propertyValue.PropertyChanged += handler;
			}
		}
		#endregion
	}
}
