/*
 * Base for designer properties: a text Value with change notification, descriptive settings, child
 * properties and XML round-tripping. Serialize writes either an attribute, an element holding
 * SerializationValue, or an element with children. Deserialize reads from the same place. Check
 * starts an empty list for subclasses to extend, and PackContentToPackage forwards to the
 * children.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public abstract class PropertyValue : ObservableObject, IPropertyValue
    {
        private readonly string _serializationName;
        private string _value;

        public string Name { get; protected set; }

        public string SerializationName
        {
            get
            {
                return _serializationName;
            }
        }

        public string Description { get; }

        public virtual string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool IsRequired { get; }

        public bool IsSerializable { get; }

        public bool IsAttribute { get; set; }

        public ICollection<IPropertyValue> Children { get; }

        protected virtual string SerializationValue
        {
            get => Value;
            set => Value = value;
        }

        protected PropertyValue(string name, string description, bool required, bool serializable,
            string serializationName)
        {
            Name = name;
            Description = description;
            Children = new ObservableCollection<IPropertyValue>();
            IsRequired = required;
            IsSerializable = serializable;
            _serializationName = serializationName;
        }

        public void Serialize(XContainer parent)
        {
            if (!this.CanSerialize()) return;
            // The attribute form wins even when children exist.
            if (IsAttribute) parent.Add(new XAttribute(SerializationName, SerializationValue));
            else if (Children.Count == 0) parent.Add(new XElement(SerializationName, SerializationValue));
            else this.SerializePropertyWithChildren(parent);
        }

        public void Deserialize(XElement element)
        {
            if (element == null || !IsSerializable) return;
            if (IsAttribute)
                SerializationValue = element.Attribute(SerializationName)?.Value;
            else
            {
                // Children receive the named element, which may be null, and each one looks up its
                // own name inside it.
                element = element.Element(SerializationName);
                if (Children.Count == 0) SerializationValue = element?.Value;
                else foreach (var p in Children) p.Deserialize(element);
            }
        }

        public virtual void PackContentToPackage(string baseDir)
        {
            foreach (var p in Children) p.PackContentToPackage(baseDir);
        }

        public virtual ICollection<IMessage> Check()
        {
            // Returns a new mutable collection on each call, so overrides can add to it.
            return new Collection<IMessage>();
        }
    }
}
