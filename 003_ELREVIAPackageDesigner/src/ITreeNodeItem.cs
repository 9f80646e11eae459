/*
 * State and display data that a tree view node binds to.
 */
namespace ELREVIA.PackageDesigner
{
    public interface ITreeNodeItem
    {
        bool IsSelected { get; set; }

        bool IsExpanded { get; set; }

        string NodeInfo { get; }

        string IconPath { get; }
    }
}
