/*
 * Tree view control that rearranges package designer items by drag and drop and by cut, copy,
 * paste and delete commands, all acting on SelectedItem, which mirrors the inner tree's selection.
 * Drag and drop carries the item itself in a data object. The clipboard carries only a fresh GUID
 * string, while the item waits in _clipboardItem, and paste works only when the clipboard GUID
 * equals that token. Cut and delete detach items from their parent at once, and a data context
 * change forgets any pending clipboard item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ELREVIA.PackageDesigner.Views
{
    [ExcludeFromCodeCoverage]
    public partial class ItemsTreeView : UserControl
    {
        #region Properties

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(ItemsTreeView), new PropertyMetadata(default(object)));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion

        #region Constructor

        public ItemsTreeView()
        {
            InitializeComponent();

            // TreeView.SelectedItem is read-only, so it is mirrored one way into this property
            // instead of bound two ways.
            SetBinding(SelectedItemProperty, new Binding(nameof(SelectedItem))
            {
                Source = this.treeView,
                Mode = BindingMode.OneWay
            });
        }

        #endregion

        #region Drag and drop support

        private const string DragDrop_Format = nameof(IPackageDesignerItem);

        private void ItemMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // A drag starts only while the left button is held over an element whose data
                // context is an item; DoDragDrop blocks until the drop ends, and any exception is
                // swallowed.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (((sender as FrameworkElement)?.DataContext is IPackageDesignerItem item))
                    {
                        var data = new DataObject(DragDrop_Format, item);
                        DragDrop.DoDragDrop(treeView, data, DragDropEffects.Copy | DragDropEffects.Move);
                    }
                }
            }
            catch { }
        }

        private void ItemDragOver(object sender, DragEventArgs e)
        {
            // Starts at no effect, so a failed check or an exception leaves the drop refused.
            e.Effects = DragDropEffects.None;
            try
            {
                if (e.Data.GetDataPresent(DragDrop_Format))
                {
                    var item = (IPackageDesignerItem)e.Data.GetData(DragDrop_Format);
                    var target = GetNearestContainer(e.OriginalSource as UIElement);
                    if (target != null)
                    {
                        // Allowed when the hovered item or its parent can take the dragged item;
                        // holding Ctrl chooses copy, otherwise move.
                        if (target.CanAddChild(item) || target.Parent.CanAddChild(item))
                        {
                            if (e.KeyStates.HasFlag(DragDropKeyStates.ControlKey))
                            {
                                e.Effects = DragDropEffects.Copy;
                            }
                            else
                            {
                                e.Effects = DragDropEffects.Move;
                            }
                        }
                    }
                }
            }
            catch { }
            // Handled, so the event stops routing here and ancestors do not reset the effect.
            e.Handled = true; 
        }

        private void ItemDrop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            try
            {
                var target = GetNearestContainer(e.OriginalSource as UIElement);
                if (target != null)
                {
                    if (e.Data.GetData(DragDrop_Format) is IPackageDesignerItem item)
                    {
                        var asCopy = e.KeyStates.HasFlag(DragDropKeyStates.ControlKey);
                        // The source is told Copy or Move only when MoveTo reports success;
                        // otherwise the effect stays None.
                        if (item.MoveTo(target, asCopy))
                        {
                            e.Effects = asCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                        }
                    }
                }
            }
            catch { }
            e.Handled = true; 
        }

        /// <summary>
        /// Climbs the visual tree from the hit element, for example a TextBlock in an item's
        /// header, to the first TreeViewItem and returns its data context as an item, or null when
        /// no TreeViewItem is found or its context is not an item.
        /// </summary>
        private IPackageDesignerItem GetNearestContainer(UIElement element)
        {
            var container = element as TreeViewItem;
            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container?.DataContext as IPackageDesignerItem;
        }

        #endregion

        #region Commands

        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CutItem(SelectedItem as IPackageDesignerItem);
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyItem(SelectedItem as IPackageDesignerItem);
        }

        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PasteItem(SelectedItem as IPackageDesignerItem);
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteItem(SelectedItem as IPackageDesignerItem);
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Any earlier pair is cleared first, so even a rejected cut cancels a pending cut or copy;
        /// on success the item leaves its parent at once and comes back only through a later paste.
        /// </summary>
        private Task CutItem(IPackageDesignerItem item)
        {
            _clipboardItem = default((Guid, IPackageDesignerItem));
            if (item?.Parent != null && item.Parent.CanAddChild(item))
            {
                _clipboardItem = (Guid.NewGuid(), item);
                Clipboard.SetData(ClipboardFormat_Cut, _clipboardItem.Token.ToString());
                item.Parent.RemoveChild(item);
                treeView.Focus();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same as a cut, but the item stays in place and the token goes under the copy format,
        /// which paste treats as a request to copy.
        /// </summary>
        private Task CopyItem(IPackageDesignerItem item)
        {
            _clipboardItem = default((Guid, IPackageDesignerItem));
            if (item?.Parent != null && item.Parent.CanAddChild(item))
            {
                _clipboardItem = (Guid.NewGuid(), item);
                Clipboard.SetData(ClipboardFormat_Copy, _clipboardItem.Token.ToString());
            }
            return Task.CompletedTask;
        }

        private Task PasteItem(IPackageDesignerItem target)
        {
            if (target == null) return Task.CompletedTask;
            // The copy format's presence chooses copy over move; the GUID is read from the copy
            // format first, then the cut format.
            var asCopy = Clipboard.ContainsData(ClipboardFormat_Copy);
            var guidString = (Clipboard.GetData(ClipboardFormat_Copy) as string) ?? (Clipboard.GetData(ClipboardFormat_Cut) as string);
            if (Guid.TryParse(guidString, out var guid))
            {
                // A missing, unparsable or stale token does not match, so clipboard text from
                // elsewhere pastes nothing.
                if (guid == _clipboardItem.Token)
                {
                    _clipboardItem.Item.MoveTo(target, asCopy);
                    // After a cut the pair is cleared so the item is pasted once; after a copy it
                    // stays for repeated pastes.
                    if (!asCopy) _clipboardItem = default((Guid, IPackageDesignerItem));
                }
            }
            return Task.CompletedTask;
        }

        private Task DeleteItem(IPackageDesignerItem item)
        {
            if (item?.Parent != null && item.Parent.CanRemoveChild(item))
            {
                item.Parent.RemoveChild(item);
                // If the deleted item or any descendant is the pending clipboard item, the pair is
                // cleared so paste cannot bring it back.
                if (ReferenceEquals(_clipboardItem.Item, item) || item.Children.Traverse(c => c.Children).Contains(_clipboardItem.Item))
                {
                    _clipboardItem = default((Guid, IPackageDesignerItem));
                }
                treeView.Focus();
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Event handlers

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Items from the previous data context must not be pasted into the new one.
            _clipboardItem = default((Guid, IPackageDesignerItem));
        }

        /// <summary>
        /// A right click selects and focuses the item first, so the entries of its context menu
        /// act on that item; handled here so the outer items keep their state.
        /// </summary>
        private void ItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem item)
            {
                item.IsSelected = true;
                item.Focus();
                e.Handled = true;
            }
        }

        private void HandleCanCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedItem is IPackageDesignerItem;
        }

        private void HandleCanCutOrDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cut and Delete need a parent that agrees to remove the item.
            e.CanExecute = (SelectedItem is IPackageDesignerItem item && 
                            item.Parent != null && item.Parent.CanRemoveChild(item));
        }

        private void HandleCanPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (SelectedItem is IPackageDesignerItem target)
            {
                var guidString = (Clipboard.GetData(ClipboardFormat_Copy) as string) ?? (Clipboard.GetData(ClipboardFormat_Cut) as string);
                if (Guid.TryParse(guidString, out var guid))
                {
                    if (guid == _clipboardItem.Token)
                    {
                        var isTarget = target.CanAddChild(_clipboardItem.Item);
                        // The parent is asked only when the selected item itself refuses; the same
                        // token check as in PasteItem disables paste for foreign clipboard
                        // content.
                        var isTargetParent = !isTarget && target.Parent?.CanAddChild(_clipboardItem.Item) == true;
                        e.CanExecute = isTarget || isTargetParent;
                    }
                }
            }
        }

        #endregion

    }
}
