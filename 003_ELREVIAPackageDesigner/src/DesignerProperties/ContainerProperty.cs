/*
 * Groups child property values under one expandable node that has no value of its own.
 * Serializing, deserializing, packing and checking are all handed on to each child in turn.
 * Children are added through Add or the Children collection, and enumerating the container yields
 * that same collection. Selecting a child swaps the shown description for that child's name and
 * description, and collapsing the container clears the selection so its own text is shown again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    /// <summary>
    /// Container implementation of <see cref="IPropertyValue"/> interface. It serializes all child properties. <see cref="Value"/> property is always NULL
    /// </summary>
    public class ContainerProperty : ObservableObject, IPropertyValue, IPropertyContainer, IEnumerable<IPropertyValue>
	{
		#region Constructor

		public ContainerProperty(string name, string description, bool required, bool serializable, string serializationName)
		{
			Name = name;
			Description = description;
			SerializationName = serializationName;
			IsRequired = required;
			IsSerializable = serializable;
		}

		#endregion

		#region Properties

		public ICollection<IPropertyValue> Children { get; } = new ObservableCollection<IPropertyValue>();

		public string Name { get; }
		private string _description;
		public string Description
		{
			// With a child selected, the text is built from the child, e.g. a child named Where
			// gives "Where: " followed by that child's description; otherwise the stored text is
			// returned.
			get => _selectedChild == null ? _description : _selectedChild.Name + ": " + _selectedChild.Description;
			set => SetProperty(ref _description, value);
		}
		public string Value
		{
			// Reads always give null and writes are discarded, because the data lives only in the
			// children.
			get => null;
			set { }
		}
		public bool IsRequired { get; }
		public bool IsAttribute => false;
		public bool IsSerializable { get; }
		public string SerializationName { get; }
		private IPropertyValue _selectedChild;
		public IPropertyValue SelectedChild
		{
			get => _selectedChild;
			set
			{
				// Description depends on the selection, so its change is raised only when the
				// selection really changed.
				if (SetProperty(ref _selectedChild, value))
					OnPropertyChanged(nameof(Description));
			}
		}
		private bool _isExpanded = false;
		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (SetProperty(ref _isExpanded, value))
				{
					// Collapsing drops the selection so a hidden child's description is no longer
					// shown, and Description is raised on any change of expansion.
					if (!_isExpanded)
						SelectedChild = null;

					OnPropertyChanged(nameof(Description));
				}
			}
		}

		#endregion

		#region Methods

		public virtual void Serialize(XContainer parent)
		{
			if (!this.CanSerialize())
				return;

			this.SerializePropertyWithChildren(parent);
		}

		public virtual void Deserialize(XElement element)
		{
			if (element == null || !IsSerializable)
				return;

			// Accepts either a parent that holds a child element named SerializationName or that
			// element itself; if neither matches, the next check returns without reading anything.
			element = element.Element(SerializationName) ?? element;
			if (element.Name != SerializationName)
				return;

			// Each child reads its own data from inside the container element.
			foreach (var child in Children)
				child.Deserialize(element);
		}

		public virtual void PackContentToPackage(string baseDir)
		{
			foreach (var child in Children)
				child.PackContentToPackage(baseDir);
		}
		public virtual ICollection<IMessage> Check()
        {
			var messages = new Collection<IMessage>();
			foreach (var propertyValue in Children)
			{
				// A required child left empty gives one message naming the child and this
				// container, and that child's own checks are skipped.
				if (propertyValue.IsRequiredAndEmpty())
					messages.Add(PackageDesignerMessage.RequiredPropertyIsEmptyMessage(propertyValue.Name, Name));
				else
					messages.AddRange(propertyValue.Check());
			}

			return messages;
		}

		#endregion

		#region ICollection<IPropertyValue>

		public void Add(IPropertyValue child)
		{
			Children.Add(child);
		}

		public IEnumerator<IPropertyValue> GetEnumerator()
		{
			return Children.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion
	}
}
