namespace ELREVIA.PackageDesigner.ViewModels
{
    /// <summary>
    /// Where a menu entry goes: First, Last, or Before/After a reference entry. The reference is a command or a popup
    /// of the command location dialog; other references (or none) leave both null.
    /// </summary>
    public sealed class InsertionPositionData
    {
        public InsertionPositionData(InsertionPosition where, MenuItemConfigViewModel reference)
        {
            Where = where;
            Command = reference as CommandConfigViewModel;
            Popup = reference as PopupConfigViewModel;
        }

        public InsertionPosition Where { get; }

        public CommandConfigViewModel Command { get; }

        public PopupConfigViewModel Popup { get; }
    }
}
