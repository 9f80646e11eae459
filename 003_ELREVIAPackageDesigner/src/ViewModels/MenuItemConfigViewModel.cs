using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using _3S.ElreVia.Core.Views;

namespace ELREVIA.PackageDesigner.ViewModels
{
    /// <summary>
    /// One node of the host menu tree in the command location dialog: a popup, a command (or the user's new-command
    /// placeholder) or a separator, taken from the host menu or created by the user.
    /// </summary>
    public abstract class MenuItemConfigViewModel : ObservableObject
    {
        protected readonly IPackageLocalization _localization;

        private bool _isSelected;
        private InsertionPositionData _position;

        protected MenuItemConfigViewModel(IPackageLocalization localization, PopupConfigViewModel parent)
        {
            _localization = localization;
            Parent = parent;
            Name = new LocalizableStringProperty(Resources.Name, Resources.Desc_Name_Popup, true, false, "Name", localization);
        }

        /// <summary>
        /// Null for the root.
        /// </summary>
        public PopupConfigViewModel Parent { get; }

        public ObservableCollection<MenuItemConfigViewModel> Items { get; } = new ObservableCollection<MenuItemConfigViewModel>();

        /// <summary>
        /// The node's context menu.
        /// </summary>
        public ICollection<IVisualCommand> Commands { get; } = new List<IVisualCommand>();

        public LocalizableStringProperty Name { get; }

        /// <summary>
        /// Empty for entries that are not shown.
        /// </summary>
        public string DisplayName => GetDisplayName();

        /// <summary>
        /// The selected nodes form one path from the root: selecting a node puts its parents on the path and takes the
        /// nodes beside it and below it off. The parents are marked quietly, as the tree view shows one selected node.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value)
                {
                    foreach (var child in Items)
                        child.Deselect();
                    for (var node = this; node.Parent != null; node = node.Parent)
                    {
                        foreach (var sibling in node.Parent.Items.Where(i => i != node))
                            sibling.Deselect();
                        node.Parent._isSelected = true;
                    }
                    SetProperty(ref _isSelected, true);
                }
                // The tree view deselects the old node after selecting the new one: a parent of the new one stays.
                else if (!Items.Any(i => i._isSelected))
                {
                    SetProperty(ref _isSelected, false);
                }
            }
        }

        public virtual bool IsSelectable => false;

        /// <summary>
        /// True if the user created the node; false if it comes from the host menu.
        /// </summary>
        public abstract bool IsUserItem { get; }

        public virtual bool IsSeparator => false;

        /// <summary>
        /// The position the user gave the node; null if none.
        /// </summary>
        public InsertionPositionData Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        }

        /// <summary>
        /// Makes the node for a host menu entry: popups and commands by their kind, anything else as a separator.
        /// </summary>
        public static MenuItemConfigViewModel Create(IPackageLocalization localization, IMenuItemBase item, PopupConfigViewModel parent)
        {
            switch (item)
            {
                case IPopupMenuItem popup:
                    return new PopupConfigViewModel(localization, parent, popup);
                case ICommandMenuItem command:
                    return new CommandConfigViewModel(localization, parent, command);
                default:
                    return new SeparatorConfigViewModel(localization, parent);
            }
        }

        public virtual IEnumerable<PopupProperty> GetPopupPath() => Enumerable.Empty<PopupProperty>();

        /// <summary>
        /// Null means no command position was chosen.
        /// </summary>
        public virtual InsertionPositionData GetCommandPosition() => null;

        /// <summary>
        /// Null for nodes that are no popups.
        /// </summary>
        public virtual PopupProperty GetPopupProperty() => null;

        /// <summary>
        /// The position of a child without one of its own: after the nearest host entry above it, else before the
        /// nearest host entry below it, else first.
        /// </summary>
        public InsertionPositionData GetDefaultPositionOfChild(MenuItemConfigViewModel child)
        {
            var index = Items.IndexOf(child);
            var above = Items.Take(index).LastOrDefault(IsAnchor);
            if (above != null)
                return new InsertionPositionData(InsertionPosition.After, above);
            var below = Items.Skip(index + 1).FirstOrDefault(IsAnchor);
            if (below != null)
                return new InsertionPositionData(InsertionPosition.Before, below);
            return new InsertionPositionData(InsertionPosition.First, null);
        }

        /// <summary>
        /// True if this node is the anchor that a stored position names: a command by its GUID, a popup by its name.
        /// </summary>
        public bool MatchesInsertionPosition(InsertionPositionProperty position)
        {
            if (this is CommandConfigViewModel command)
                return command.CommandGuid.HasValue && command.CommandGuid == position.CommandProperty.Data;
            if (this is PopupConfigViewModel && position.PopupNameProperty != null)
                return !string.IsNullOrEmpty(DisplayName) && DisplayName == position.PopupNameProperty.GetCurrentLocalizedValue();
            return false;
        }

        protected void InsertAbove(MenuItemConfigViewModel newItem, MenuItemConfigViewModel reference)
        {
            var siblings = reference.Parent.Items;
            siblings.Insert(siblings.IndexOf(reference), newItem);
            newItem.Position = new InsertionPositionData(InsertionPosition.Before, reference);
            newItem.IsSelected = true;
        }

        protected void InsertBelow(MenuItemConfigViewModel newItem, MenuItemConfigViewModel reference)
        {
            var siblings = reference.Parent.Items;
            siblings.Insert(siblings.IndexOf(reference) + 1, newItem);
            newItem.Position = new InsertionPositionData(InsertionPosition.After, reference);
            newItem.IsSelected = true;
        }

        protected abstract string GetDisplayName();

        protected virtual LocalizableString CreateLocalizedName() => Name.SelectedLocalization;

        private void Deselect()
        {
            foreach (var child in Items)
                child.Deselect();
            SetProperty(ref _isSelected, false, nameof(IsSelected));
        }

        private static bool IsAnchor(MenuItemConfigViewModel item) => !item.IsUserItem && !item.IsSeparator;
    }
}
