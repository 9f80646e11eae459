using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using CommunityToolkit.Mvvm.Input;
using System.Drawing;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// Dynamically created context menu items.
    /// </summary>
    public sealed class AddContextMenuItem : IVisualCommand
    {
        private readonly IPackageDesignerItem _parent;
        private readonly ItemType _typeToAdd;
        private readonly IItemProvider _packageDesignerItemProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddContextMenuItem"/> class.
        /// </summary>
        /// <param name="name">The display name for context menu item.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="packageDesignerItemProvider">The package designer item provider.</param>
        /// <param name="parent">The parent package designer item.</param>
        /// <param name="typeToAdd">The type of item to add</param>
        public AddContextMenuItem(string name, Icon icon, IItemProvider packageDesignerItemProvider, IPackageDesignerItem parent, ItemType typeToAdd)
        {
            _parent = parent;
            _typeToAdd = typeToAdd;
            _packageDesignerItemProvider = packageDesignerItemProvider;

            this.Name = name;
            this.Icon = icon;
            // CanAddItem is evaluated when the bound control queries CanExecute. This RelayCommand
            // does not requery by itself.
            this.Command = new RelayCommand(AddItem, CanAddItem);
        }

        /// <summary>
        /// Adds the package designer item.
        /// </summary>
        private void AddItem()
        {
            // Checked again because Execute can be called without a prior CanExecute check. The
            // parent may also have gained a child of this type since the menu was built.
            if (!CanAddItem())
            {
                return;
            }

            try
            {
                var item = _packageDesignerItemProvider.CreatePackageDesignerItem(_typeToAdd, _parent);
                _parent.AddChild(item);
                // Selection and expansion are set after AddChild so that they apply to the item
                // once it is in the tree.
                item.IsSelected = true;
                item.IsExpanded = true;
            }
            catch (Exception ex)
            {
                // Earlier designer messages are cleared so that only this error is listed. It is
                // also reported through the message service under a fixed key.
                var category = new PackageDesignerMessageCategory();
                APEnvironment.MessageStorage.ClearMessages(category);

                var message = $"Cannot add item: {ex.Message}";
                APEnvironment.MessageStorage.AddMessage(category, new PackageDesignerMessage(message, Severity.Error));
                ((IMessageServiceWithKeys)APEnvironment.MessageService).Error(message, "ContextMenuItem.AddItem.Error");
            }
        }

        /// <summary>
        /// Predicate whether the item can be added to the selected item in the current context.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the item can be added to the selected item; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddItem()
        {
            return _parent.AcceptsChild(_typeToAdd);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public Icon Icon { get; private set; }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public ICommand Command { get; private set; }
    }

    /// <summary>
    /// Navigation, lookup, cardinality and move helpers for the package designer item tree.
    /// </summary>
    public static class ItemExtensions
    {
        /// <summary>
        /// Gets the tree path of the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The tree path of the item.</returns>
        public static string GetDefaultTreePath(this IPackageDesignerItem item)
        {
            if (item == null)
                return null;

            // Joins the parent's GetTreePath with this item's name. For example, a parent path of
            // "Package" and a name of "File" give "Package\File". A root item yields only its own
            // name.
            return item.Parent != null ? Path.Combine(item.Parent.GetTreePath(), item.SerializationName) : item.SerializationName;
        }

        public static string GetNumberedTreePath(this IPackageDesignerItem item)
        {
            if (item == null)
                return null;

            // Zero-based position among siblings of the same type. For example, with children
            // [File, Folder, File], the second File gets 1 and becomes "File_1". An item that is
            // not in its parent's Children gets -1.
            var typeIndex = item.Parent != null ? item.Parent.Children.Where(p => p.ItemType == item.ItemType).ToList().IndexOf(item) : 0;

            return item.Parent != null ? Path.Combine(item.Parent.GetTreePath(), $"{item.SerializationName}_{typeIndex}") : item.SerializationName;
        }

        /// <summary>
        /// Gets the one child of the given item type.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <returns>The requested child.</returns>
        public static IPackageDesignerItem GetChild(this IPackageDesignerItem item, ItemType itemType)
        {
            // Single throws when there is no child of that type or when there is more than one.
            return item.Children.Single(c => c.ItemType == itemType);
        }

        /// <summary>
        /// Gets the children of the given item type.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <returns>The requested children.</returns>
        public static IEnumerable<IPackageDesignerItem> GetChildren(this IPackageDesignerItem item, ItemType itemType)
        {
            return item.Children.Where(c => c.ItemType == itemType);
        }

        /// <summary>
        /// Yields the items and everything the selector reaches from them.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="selector">The selector.</param>
        /// <returns></returns>
        public static IEnumerable<T> Traverse<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> selector)
        {
            // Depth-first pre-order traversal with lazy evaluation. Because a stack is used, the
            // last item and the last child are visited first. The selector must not lead back to
            // an ancestor, or the traversal never ends.
            var stack = new Stack<T>(items);
            while (stack.Any())
            {
                var next = stack.Pop();
                yield return next;

                foreach (var child in selector(next))
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Gets the property value by serialization name.
        /// </summary>
        /// <param name="item">The package designer item.</param>
        /// <param name="serializationName">Name of the serialization.</param>
        /// <returns></returns>
        public static TProperty Property<TProperty>(this IPackageDesignerItem item, string serializationName) where TProperty : class, IPropertyValue
        {
            // Throws when the name is missing or appears twice. The cast throws when the property
            // has a different type.
            return (TProperty)item.PropertyValues.Single(pv => pv.SerializationName == serializationName);
        }

        /// <summary>
        /// Gets the property value by serialization name.
        /// </summary>
        /// <param name="item">The package designer item.</param>
        /// <param name="serializationName">Name of the serialization.</param>
        /// <param name="property">Resulting property value.</param>
        /// <returns></returns>
        public static bool GetProperty<TProperty>(this IPackageDesignerItem item, string serializationName, out TProperty property) where TProperty : class, IPropertyValue
        {
            // A type mismatch yields null and false. A duplicate name still makes SingleOrDefault
            // throw.
            property = item.PropertyValues.SingleOrDefault(pv => pv.SerializationName == serializationName) as TProperty;
            return property != null;
        }

        public static bool GetOptionalProperty<TProperty>(this IPackageDesignerItem item, string serializationName, out TProperty property) where TProperty : class, IPropertyValue
        {
            property = item.PropertyValues.SingleOrDefault(pv => pv.SerializationName == serializationName) as TProperty;
            // Counts as present only with a non-empty value or at least one child. A null Children
            // collection counts as no children.
            return property != null && (!string.IsNullOrEmpty(property.Value) || (property.Children?.Count > 0));
        }

        public static string GetPropertyValue(this IPackageDesignerItem item, string serializationName)
        {
            // Returns null both when the property is missing and when its value is null.
            if (!item.GetProperty(serializationName, out IPropertyValue property))
            {
                return null;
            }

            return property.Value;
        }

        /// <summary>
        /// Predicate whether the item can have a child of the specified type.
        /// </summary>
        /// <param name="item">The package designer item.</param>
        /// <param name="itemType">The type of the potential child.</param>
        /// <returns>
        ///   <c>true</c> if the item can have a child of the specified type; otherwise, <c>false</c>.
        /// </returns>
        public static bool AcceptsChild(this IPackageDesignerItem item, ItemType itemType)
        {
            if (item == null)
            {
                return false;
            }

            // With One or ZeroOrOne, a child can be added only while none of that type exists.
            // Zero and unknown cardinalities refuse.
            switch (item.AllowedChildCount(itemType))
            {
                case Cardinality.ZeroOrOne:
                case Cardinality.One:
                    return !item.Children.Any(c => c.ItemType == itemType);
                case Cardinality.ZeroOrMore:
                case Cardinality.OneOrMore:
                    return true;
                case Cardinality.Zero:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Predicate whether the item can have the specified item as child.
        /// </summary>
        /// <param name="item">The parent item.</param>
        /// <param name="child">The child item.</param>
        /// <returns>
        ///   <c>true</c> if the item can have the specified item as child; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanAddChild(this IPackageDesignerItem item, IPackageDesignerItem child)
        {
            if (item == null)
            {
                return false;
            }

            if (child == null)
            {
                return false;
            }

            if (!item.AcceptsChild(child.ItemType))
            {
                return false;
            }

            // Refuses to make an item a child of itself or of its own descendant, which would
            // create a cycle.
            if (child.IsParentOf(item))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Predicate whether the item can have the specified item as child removed.
        /// </summary>
        /// <param name="item">The parent item.</param>
        /// <param name="child">The child item.</param>
        /// <returns>
        ///   <c>true</c> if the item can have the specified item as child removed; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanRemoveChild(this IPackageDesignerItem item, IPackageDesignerItem child)
        {
            if (item == null)
            {
                return false;
            }

            if (child == null)
            {
                return false;
            }

            if (child.Parent != item)
            {
                return false;
            }

            switch (item.AllowedChildCount(child.ItemType))
            {
                case Cardinality.ZeroOrOne:
                case Cardinality.Zero:
                case Cardinality.ZeroOrMore:
                    return true;
                case Cardinality.One:
                case Cardinality.OneOrMore:
                    // Take(2) stops after two matches. A mandatory child may be removed only while
                    // another of the same type remains.
                    var count = item.Children.Where(c => c.ItemType == child.ItemType).Take(2).Count();
                    return count > 1;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when item is child itself or any ancestor of child. The check walks up child's
        /// parent chain until it reaches null.
        /// </summary>
        public static bool IsParentOf(this IPackageDesignerItem item, IPackageDesignerItem child)
        {
            if (item == null || child == null)
            {
                return false;
            }

            if (child == item)
            {
                return true;
            }

            return item.IsParentOf(child.Parent);
        }

        /// <summary>
        /// Moves the current item relatively to the specified target item as configured.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target item.</param>
        /// <returns>
        ///   <c>true</c> if the item has been moved to the specified target, otherwise <c>false</c>
        /// </returns>
        public static bool MoveTo(this IPackageDesignerItem source, IPackageDesignerItem target, bool copy)
        {
            // first, try adding to the target itself (add as child)
            var willMove = target.CanAddChild(source);

            // condition to add as sibling
            var willInsert = !willMove && target.Parent.CanAddChild(source);

            // Being added as a child takes precedence over being inserted as a sibling. For a root
            // target, Parent is null and CanAddChild returns false, so only adding as a child is
            // possible.
            if (willMove || willInsert)
            {
                if (copy)
                {
                    // The checks above run on the original. The clone is made only once a move is
                    // certain.
                    source = source.Clone();
                }

                if (willMove)
                {
                    target.AddChild(source);
                }
                else
                {
                    // Inserting at the target's index places the item directly before the target.
                    target.Parent.InsertChild(target.Parent.Children.IndexOf(target), source);
                }

                return true;
            }

            return false;
        }

        public static System.Xml.Linq.XElement ToXElement(this IPackageDesignerItem item)
        {
            var doc = new System.Xml.Linq.XDocument();
            item.Serialize(doc);
            // Serialize adds the item's element to the empty document. The lookup returns null if
            // the element name differs from SerializationName.
            return doc.Element(item.SerializationName);
        }
    }
}
