/*
 * A named command with an icon, as held in ContextMenuItems.
 */
using System.Drawing;
using System.Windows.Input;

namespace ELREVIA.PackageDesigner
{
    public interface IVisualCommand
    {
        string Name { get; }

        Icon Icon { get; }

        ICommand Command { get; }
    }
}
