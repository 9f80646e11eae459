/*
 * Extension helpers on IPropertyValue for saving and checking properties; a property counts as
 * holding data when it has a non-empty value or any child.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner
{
    public static class PropertyExtensions
    {
        /// <summary>
        /// False for a null or non-serializable property, and for one with neither a value nor
        /// children.
        /// </summary>
        public static bool CanSerialize(this IPropertyValue property) => property != null && property.IsSerializable && (!string.IsNullOrEmpty(property.Value) || property.Children.Count != 0);

        public static bool IsRequiredAndEmpty(this IPropertyValue prop) => prop.IsRequired && string.IsNullOrEmpty(prop.Value) && prop.Children.Count < 1;

        /// <summary>
        /// Finds the first child with the given name and returns whether one exists; value stays
        /// null when none does.
        /// </summary>
        public static bool GetChildValue(this IPropertyValue property, string name, out string value)
        {
            value = null;

            var childResult = property.Children.FirstOrDefault(pv => pv.Name == name);

            if (childResult != null)
                value = childResult.Value;

            return childResult != null;
        }

        public static void SerializePropertyWithChildren(this IPropertyValue property, XContainer parent)
        {
            // Writes one element named by SerializationName and lets each child serialize itself
            // into it; the property's own Value is not written here.
            var element = parent.AddElement(property.SerializationName);

            foreach (var child in property.Children)
            {
                child.Serialize(element);
            }
        }
    }
}
