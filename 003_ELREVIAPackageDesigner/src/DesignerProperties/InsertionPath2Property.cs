/*
 * Stores a command's location as a chain of PopupProperty children plus an
 * InsertionPositionProperty. The edit command opens the insertion path editor on a
 * PopupConfigViewModel built from the current popups and position, and replaces both once the
 * dialog is confirmed. The clear command empties both. Serialize writes the property with its
 * children, and Deserialize rebuilds the popups from "Popup" elements.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using ELREVIA.PackageDesigner.ViewModels;
using ELREVIA.PackageDesigner.Views;
using CommunityToolkit.Mvvm.Input;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class InsertionPath2Property : ContainerProperty
    {
        /// <summary>
        /// Passed to every PopupProperty and InsertionPositionProperty this class creates.
        /// </summary>
        private readonly IPackageLocalization _localization;
        private InsertionPositionProperty _insertionPosition;

        public ICommand EditInsertionPathCommand { get; }

        public ICommand ClearInsertionPathCommand { get; }

        public InsertionPositionProperty CommandInsertionPosition
        {
            get => _insertionPosition;
            set => SetProperty(ref _insertionPosition, value);
        }

        public string DisplayPath
        {
            get
            {
                var sb = new StringBuilder();
                // Popups named "Tools" and "Extras" give "Tools/Extras"; with no popups the result
                // is empty.
                foreach (var popup in Children.OfType<PopupProperty>())
                {
                    if (sb.Length > 0) sb.Append("/");
                    sb.Append(popup.NameProperty.Value);
                }

                return sb.ToString();
            }
        }

        public InsertionPath2Property(string description, IPackageLocalization localization)
            : base(Properties.Resources.InsertionPath2, description, false, true, "InsertionPath2")
        {
            _localization = localization;
            EditInsertionPathCommand = new RelayCommand(EditInsertionPath);
            ClearInsertionPathCommand = new RelayCommand(ClearInsertionPath);
        }

        private void EditInsertionPath()
        {
            var vm = new PopupConfigViewModel(_localization, Children.OfType<PopupProperty>(),
                CommandInsertionPosition);

            var dlg = new InsertionPathEditor()
            {
                DataContext = vm,
                Width = 800,
                Height = 600,
                Title = Properties.Resources.WindowTitle_CommandLocation
            };
            if (dlg.ShowDialog() == true)
            {
                var popups = vm.GetPopupPath().ToArray();
                // If the dialog is confirmed but yields no popup path, or below no command
                // position, the existing path is left untouched.
                if (popups.Length == 0)
                    return;

                var commandPosition = vm.GetCommandPosition();
                if (commandPosition == null)
                    return;

                // Old popups and the old position are removed before the new ones are added, so
                // the two never mix.
                Children.Clear();
                CommandInsertionPosition = null;
                foreach (var popup in popups) Children.Add(popup);

                var insertionPosition = new InsertionPositionProperty(Properties.Resources.Desc_InsertionPosition_Menu,
                    _localization, false, true);
                insertionPosition.WhereProperty.Data = commandPosition.Where;
                insertionPosition.CommandProperty.Data = commandPosition.Command?.CommandGuid;
                CommandInsertionPosition = insertionPosition;
                // DisplayPath is computed, so its change has to be raised by hand.
                OnPropertyChanged(nameof(DisplayPath));
            }
        }

        private void ClearInsertionPath()
        {
            Children.Clear();
            CommandInsertionPosition = null;
            OnPropertyChanged(nameof(DisplayPath));
        }

        public override void Serialize(XContainer parent)
        {
            if (!this.CanSerialize()) return;
            this.SerializePropertyWithChildren(parent);
        }

        /// <summary>
        /// Restores only the popups; CommandInsertionPosition is left as it was.
        /// </summary>
        public override void Deserialize(XElement element)
        {
            if (element == null || !IsSerializable) return;
            var e = element.Element(SerializationName);
            if (e == null) return;
            // Existing children are cleared only once the element is found, so a missing element
            // keeps them.
            Children.Clear();
            foreach (var popup in e.Elements("Popup"))
            {
                var childProp = new PopupProperty(_localization);
                childProp.Deserialize(popup);
                Add(childProp);
            }
        }
    }
}
