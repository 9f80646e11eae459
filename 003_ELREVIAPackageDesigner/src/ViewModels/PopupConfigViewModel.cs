/*
 * Builds the editable menu tree of the package designer, in which popup nodes hold child items
 * such as popups, commands and separators. Nodes are created from engine menu items, from saved
 * designer PopupProperty values, or by the user through the commands each popup registers. The
 * root constructor loads the engine menu configuration, then ApplyPopupConfig walks a saved popup
 * path: it selects popups that already exist, inserts missing ones at their recorded position, and
 * finally adds a command insertion entry. GetPopupPath and GetCommandPosition read the selected
 * items back into properties. CreateLocalizedName registers names in the shared package
 * localization and reuses compatible strings that are already there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVIA.PackageDesigner.Properties;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Views;

namespace ELREVIA.PackageDesigner.ViewModels
{
    using PackageDesigner = global::ELREVIA.PackageDesigner;
    public sealed class PopupConfigViewModel : MenuItemConfigViewModel
    {
        #region Fields

        /// <summary>
        /// Engine menu item mirrored by this node. It is null for popups the user creates or that
        /// are restored from designer properties, which makes IsUserItem true and routes naming
        /// through Name.
        /// </summary>
        private readonly IPopupMenuItem _popupMenuItem;

        #endregion Fields

        #region Properties

        public override bool IsSelectable => true;

        public override bool IsUserItem => _popupMenuItem == null;

        #endregion Properties

        #region Constructors

        public PopupConfigViewModel(IPackageLocalization localization, PopupConfigViewModel parent)
            : base(localization, parent)
        {
            // The root, built with a null parent, registers no commands of its own.
            if (parent != null)
            {
                this.Commands.Add(new VisualCommand(Resources.AddPopupFirst, _ => AddPopupFirst()));
                this.Commands.Add(new VisualCommand(Resources.AddPopupLast, _ => AddPopupLast()));
                this.Commands.Add(new VisualCommand(Resources.AddCommandFirst, _ => AddCommandFirst()));
                this.Commands.Add(new VisualCommand(Resources.AddCommandLast, _ => AddCommandLast()));
                this.Commands.Add(new VisualCommand(Resources.InsertPopupAbove, _ => InsertPopupAbove(), _ => Parent != null));
                this.Commands.Add(new VisualCommand(Resources.InsertPopupBelow, _ => InsertPopupBelow(), _ => Parent != null));

                // Command insertion next to this popup is offered only when it sits at least two
                // levels below the root, so commands are never placed directly beside top-level
                // popups.
                if (parent.Parent != null)
                {
                    this.Commands.Add(new VisualCommand(Resources.InsertCommandAbove, _ => InsertCommandAbove(), _ => Parent != null));
                    this.Commands.Add(new VisualCommand(Resources.InsertCommandBelow, _ => InsertCommandBelow(), _ => Parent != null));
                }
            }
        }

        public PopupConfigViewModel(IPackageLocalization localization, PopupConfigViewModel parent, IPopupMenuItem popupMenuItem)
            : this(localization, parent)
        {
            _popupMenuItem = popupMenuItem;
            // Name is assigned only after _popupMenuItem is set, so GetDisplayName takes the
            // engine-name branch.
            this.Name.Value = GetDisplayName();

            if (_popupMenuItem?.Items != null)
            {
                bool addedSeparator = false;
                foreach (IMenuItemBase item in _popupMenuItem.Items)
                {
                    MenuItemConfigViewModel model = Create(localization, item, this);
                    //only add entries which are not empty, or else singular separators.
                    if (!string.IsNullOrEmpty(model.DisplayName) || (!addedSeparator && model.IsSeparator))
                    {
                        this.Items.Add(model);
                        addedSeparator = model.IsSeparator;
                    }
                }
            }
        }

        public PopupConfigViewModel(IPackageLocalization localization, PopupConfigViewModel parent, PackageDesigner.DesignerProperties.PopupProperty popup)
            : this(localization, parent)
        {
            // Both the current text and the chosen localization are copied from the saved
            // property, so GetPopupProperty can write them back unchanged.
            this.Name.Value = popup.NameProperty.GetCurrentLocalizedValue();
            this.Name.SelectedLocalization = popup.NameProperty.SelectedLocalization;
        }

        public PopupConfigViewModel(IPackageLocalization localization, IEnumerable<PackageDesigner.DesignerProperties.PopupProperty> path, PackageDesigner.DesignerProperties.InsertionPositionProperty commandInsertionProperty)
            : this(localization, null)
        {
            // If the frame is not an IFrame7, the root stays empty and the saved path is not
            // applied.
            var frame = APEnvironment.Engine.Frame as IFrame7;
            if (frame != null)
            {
                var rootConfig = frame.Configuration.LoadMenuConfiguration(null, null);
                foreach (IMenuItemBase item in rootConfig.Items)
                {
                    MenuItemConfigViewModel model = Create(localization, item, this);
                    //anything that is not visible in the GUI, can be ignored, esp. the item "reserved"
                    if (!model.IsSeparator)
                    {
                        this.Items.Add(model);
                    }
                }

                //reverse the path and then apply it
                var localPath = new Stack<PackageDesigner.DesignerProperties.PopupProperty>();
                // Pushing the reversed path leaves the first element on top, so Pop yields the
                // outermost popup first. Example: path [File, Export] pushes Export, then File,
                // and Pop returns File.
                foreach (var pathItem in path.Reverse())
                {
                    localPath.Push(pathItem);
                }
                ApplyPopupConfig(localPath, commandInsertionProperty);
            }
        }

        #endregion Constructors

        #region Methods

        public override IEnumerable<PackageDesigner.DesignerProperties.PopupProperty> GetPopupPath()
        {
            // Walks the selected chain of items and yields one PopupProperty per item, stopping at
            // the first item whose GetPopupProperty returns null.
            IEnumerable<MenuItemConfigViewModel> selectionPath = GetSelectionPath();
            foreach (MenuItemConfigViewModel item in selectionPath)
            {
                var popup = item.GetPopupProperty();
                if (popup != null)
                {
                    yield return popup;
                }
                else
                {
                    break;
                }
            }
        }

        public override InsertionPositionData GetCommandPosition()
        {
            // The deepest selected item supplies the command position; when nothing is selected
            // the result is null.
            return GetSelectionPath().LastOrDefault()?.GetCommandPosition();
        }

        public override PackageDesigner.DesignerProperties.PopupProperty GetPopupProperty()
        {
            // An explicit Position wins; otherwise the parent supplies a default, so when Position
            // is unset this requires a non-null Parent.
            var position = this.Position ?? this.Parent.GetDefaultPositionOfChild(this);
            // Building the name calls CreateLocalizedName, which can add languages and strings to
            // the shared localization as a side effect.
            var result = new PackageDesigner.DesignerProperties.PopupProperty(_localization)
            {
                NameProperty =
                {
                    Value = GetDisplayName(),
                    SelectedLocalization = CreateLocalizedName()
                },

                InsertionPositionProperty =
                {
                    WhereProperty =
                    {
                        Data = position.Where
                    },

                    CommandProperty =
                    {
                        Data = position.Command?.CommandGuid
                    },

                    PopupNameProperty =
                    {
                        Value = position.Popup?.GetDisplayName(),
                        SelectedLocalization = position.Popup?.CreateLocalizedName()
                    }
                }
            };

            return result;
        }

        public override string ToString()
        {
            // Falls back to the type name when Name has no current localized value.
            return this.Name.GetCurrentLocalizedValue() ?? base.ToString();
        }

        protected override string GetDisplayName()
        {
            if (_popupMenuItem != null)
            {
                //Engine.Frame.GetNameForMenuItem is not a viable option, because when the GUI scheduler has applied the profile before, it will return invalid values.
                //The reason for this is that it applies LCIDs to the loaded resource and not to the loaded menu configuration.
                //So, first the desired localization will be searched for the current culture.

                var culture = System.Globalization.CultureInfo.CurrentCulture;
                // Walks up the culture chain until a culture with a localized name is found or the
                // invariant culture is reached. Example: de-AT, then de, then invariant. If none
                // matches, DefaultName is used.
                while (culture != System.Globalization.CultureInfo.InvariantCulture && !_popupMenuItem.LocalizedNames.ContainsKey(culture))
                {
                    culture = culture.Parent;
                }

                if (_popupMenuItem.LocalizedNames.ContainsKey(culture))
                {
                    return _popupMenuItem.LocalizedNames[culture];
                }
                else
                {
                    return _popupMenuItem.DefaultName;
                }
            }
            else
            {
                return this.Name.GetCurrentLocalizedValue();
            }
        }

        /// <summary>
        /// If possible, build a localized name, which matches names from the engine for which a localized strings already exist.
        /// </summary>
        protected override LocalizableString CreateLocalizedName()
        {
            if (_popupMenuItem != null)
            {
                LocalizableString result = new LocalizableString()
                {
                    Id = "Menu_" + MakeStringId(_popupMenuItem.DefaultName),
                    Neutral = _popupMenuItem.DefaultName
                };

                // Ordering by culture name adds any missing languages in a stable alphabetical
                // order, and each locale is registered before its value is stored.
                foreach (var entry in _popupMenuItem.LocalizedNames.OrderBy(e => e.Key.Name))
                {
                    var localeId = entry.Key.Name;
                    if (!_localization.Languages.Contains(localeId))
                    {
                        _localization.Languages.Add(localeId);
                    }

                    result.Localized[localeId] = entry.Value;
                }

                // A string with the same neutral text that is consistent as a subset or covers all
                // values as a superset is reused; only otherwise is the new string added.
                // Languages added above stay registered in either case.
                var existing = FindAlreadyExistingLocalization(result);
                if (existing != null)
                {
                    return existing;
                }
                else
                {
                    _localization.Strings.Add(result);
                    return result;
                }
            }
            else
            {
                // For user popups, the localization chosen on Name is returned as it is.
                return this.Name.SelectedLocalization;
            }
        }

        private void ApplyPopupConfig(Stack<PackageDesigner.DesignerProperties.PopupProperty> path, PackageDesigner.DesignerProperties.InsertionPositionProperty commandPosition)
        {
            // Every sibling at this level is deselected first, so only the popup that matches the
            // path ends up selected here.
            foreach (var item in this.Items)
            {
                item.IsSelected = false;
            }

            if (path.Count > 0)
            {
                //create the popup
                var popup = path.Pop();
                var popupName = popup.NameProperty.GetCurrentLocalizedValue();
                // Popups are matched by current localized name and the first match wins. A match
                // is selected and the rest of the path continues inside it, with no new item
                // inserted.
                var existing = this.Items.OfType<PopupConfigViewModel>().FirstOrDefault(i => i.Name.GetCurrentLocalizedValue() == popupName);
                if (existing != null)
                {
                    existing.IsSelected = true;
                    existing.ApplyPopupConfig(path, commandPosition);
                    return;
                }

                var item = new PopupConfigViewModel(_localization, this, popup);
                MenuItemConfigViewModel existingInsertPosition = null;
                int index = -1;
                // A missing saved position is treated as First.
                switch (popup.InsertionPositionProperty.WhereProperty.Data ?? InsertionPosition.First)
                {
                    case InsertionPosition.First:
                        this.Items.Insert(0, item);
                        item.Position = new InsertionPositionData(InsertionPosition.First, null);
                        break;
                    case InsertionPosition.Last:
                        this.Items.Add(item);
                        item.Position = new InsertionPositionData(InsertionPosition.Last, null);
                        break;
                    case InsertionPosition.Before:
                        // The anchor is found with MatchesInsertionPosition. Example: items [A, B]
                        // with Before B give index 1, so the result is [A, new, B]. If no anchor
                        // is found, the popup goes first and Position records First.
                        existingInsertPosition = Items.FirstOrDefault(i => i.MatchesInsertionPosition(popup.InsertionPositionProperty));
                        index = existingInsertPosition != null ? Items.IndexOf(existingInsertPosition) : -1;
                        if (index >= 0)
                        {
                            this.Items.Insert(index, item);
                            item.Position = new InsertionPositionData(InsertionPosition.Before, existingInsertPosition);
                        }
                        else
                        {
                            this.Items.Insert(0, item);
                            item.Position = new InsertionPositionData(InsertionPosition.First, null);
                        }
                        break;
                    case InsertionPosition.After:
                        existingInsertPosition = Items.FirstOrDefault(i => i.MatchesInsertionPosition(popup.InsertionPositionProperty));
                        index = existingInsertPosition != null ? Items.IndexOf(existingInsertPosition) : -1;
                        if (index >= 0)
                        {
                            // The popup goes just after the anchor. Example: [A, B] with After A
                            // gives [A, new, B]. If no anchor is found, the popup is appended and
                            // Position records Last.
                            this.Items.Insert(index + 1, item);
                            item.Position = new InsertionPositionData(InsertionPosition.After, existingInsertPosition);
                        }
                        else
                        {
                            this.Items.Add(item);
                            item.Position = new InsertionPositionData(InsertionPosition.Last, null);
                        }
                        break;
                }

                // The new popup starts with no items, so every remaining path entry below it is
                // created as a new popup.
                item.ApplyPopupConfig(path, commandPosition);
            }
            else if (commandPosition != null)
            {
                //create the command insertion position entry
                switch (commandPosition.WhereProperty.Data ?? InsertionPosition.First)
                {
                    case InsertionPosition.First:
                        AddCommandFirst();
                        break;
                    case InsertionPosition.Last:
                        AddCommandLast();
                        break;
                    case InsertionPosition.Before:
                        var followingCommand = Items.OfType<CommandConfigViewModel>().FirstOrDefault(item => item.CommandGuid.HasValue && item.CommandGuid == commandPosition.CommandProperty.Data);
                        if (followingCommand != null)
                        {
                            followingCommand.InsertCommandAbove();
                        }
                        else
                        {
                            AddCommandFirst();
                        }
                        break;
                    case InsertionPosition.After:
                        var precedingCommand = Items.OfType<CommandConfigViewModel>().FirstOrDefault(item => item.CommandGuid.HasValue && item.CommandGuid == commandPosition.CommandProperty.Data);
                        if (precedingCommand != null)
                        {
                            precedingCommand.InsertCommandBelow();
                        }
                        else
                        {
                            AddCommandLast();
                        }
                        break;
                }
            }
        }

        private void AddPopupFirst()
        {
            // Adds an empty user popup as the first child and selects it.
            AddFirst(new PopupConfigViewModel(_localization, this));
        }

        private void AddPopupLast()
        {
            AddLast(new PopupConfigViewModel(_localization, this));
        }

        private void InsertPopupAbove()
        {
            // Inserts a sibling into the parent's list directly above this popup.
            this.InsertAbove(new PopupConfigViewModel(_localization, Parent), this);
        }

        private void InsertPopupBelow()
        {
            this.InsertBelow(new PopupConfigViewModel(_localization, Parent), this);
        }

        private void AddCommandFirst()
        {
            // The entry has no command yet; AddFirst selects it, which lets GetCommandPosition
            // find it at the end of the selected chain.
            AddFirst(new CommandConfigViewModel(_localization, this, null));
        }

        private void AddCommandLast()
        {
            AddLast(new CommandConfigViewModel(_localization, this, null));
        }

        private void InsertCommandAbove()
        {
            base.InsertAbove(new CommandConfigViewModel(_localization, Parent, null), this);
        }

        private void InsertCommandBelow()
        {
            base.InsertBelow(new CommandConfigViewModel(_localization, Parent, null), this);
        }

        private TItem AddFirst<TItem>(TItem item)
            where TItem : MenuItemConfigViewModel
        {
            // Position records First relative to this popup as the reference item. Selecting the
            // new item extends the selected chain.
            item.Position = new InsertionPositionData(InsertionPosition.First, this);
            this.Items.Insert(0, item);
            item.IsSelected = true;
            return item;
        }

        private TItem AddLast<TItem>(TItem item)
            where TItem : MenuItemConfigViewModel
        {
            // Position records Last relative to this popup. The item is appended after the
            // existing children.
            item.Position = new InsertionPositionData(InsertionPosition.Last, this);
            this.Items.Add(item);
            item.IsSelected = true;
            return item;
        }

        private IEnumerable<MenuItemConfigViewModel> GetSelectionPath()
        {
            // At each level only the first selected child is taken, so the result is a single
            // chain with at most one item per level.
            return
                Items.Where(i => i.IsSelected)
                .Take(1)
                .Traverse(item => item.Items.Where(i => i.IsSelected).Take(1));
        }

        private LocalizableString FindAlreadyExistingLocalization(LocalizableString fullLocalization)
        {
            // A match needs the same neutral text plus one of the two compatibility checks; the
            // first match in the list is returned.
            return _localization.Strings.FirstOrDefault(existing =>
                existing.Neutral == fullLocalization.Neutral &&
                (IsSubsetOf(fullLocalization, existing) || IsSupersetOf(fullLocalization, existing))
            );
        }

        private static string MakeStringId(string id)
        {
            //restrict ids to letters, digits and the characters '_', '+' and '-'
            return id == null ? null : Regex.Replace(id, "[^a-zA-Z0-9_+-]+", string.Empty);
        }

        internal static bool IsSubsetOf(LocalizableString complete, LocalizableString existing)
        {
            // True when the Ids are equal and every locale in existing is either absent from
            // complete or has the same value. Example: complete {de:"Datei", fr:"Fichier"} and
            // existing {de:"Datei"} give true.
            if (existing.Id != complete.Id)
            {
                return false;
            }

            return existing.Localized.All(entry =>
            {
                string value;
                return !complete.Localized.TryGetValue(entry.Key, out value) || value == entry.Value;
            });
        }

        internal static bool IsSupersetOf(LocalizableString complete, LocalizableString existing)
        {
            // True when every locale in complete appears in existing with the same value; the Id
            // is not compared. Example: complete {de:"Datei"} and existing {de:"Datei",
            // fr:"Fichier"} give true, and an empty complete always gives true.
            return complete.Localized.All(entry =>
            {
                string value;
                return existing.Localized.TryGetValue(entry.Key, out value) && value == entry.Value;
            });
        }

        #endregion Methods
    }

    /// <summary>
    /// This is a menu entry, which has just a border and the name and no functionality.
    /// </summary>
    public sealed class SeparatorConfigViewModel : MenuItemConfigViewModel
    {
        #region Properties

        /// <summary>
        /// This flag drives separator filtering in the popup constructors and GetPopupPath.
        /// </summary>
        public override bool IsSeparator => true;

        public override bool IsUserItem => false;

        #endregion Properties

        #region Constructors

        public SeparatorConfigViewModel(IPackageLocalization localization, PopupConfigViewModel parent)
: base(localization, parent)
        {
            // GetDisplayName returns null, so a separator's Name always has a null value.
            this.Name.Value = GetDisplayName();
        }

        #endregion Constructors

        #region Methods

        protected override string GetDisplayName()
        {
            return null;
        }

        public override string ToString()
        {
            // A fixed line of dashes stands in for the missing name in text output.
            return "————————";
        }

        #endregion Methods
    }
}
