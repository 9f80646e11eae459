/*
 * Clipboard format names, and the token paired with the cut or copied item that paste later
 * matches.
 */
using System;

namespace ELREVIA.PackageDesigner.Views
{
    public partial class ItemsTreeView
    {
        private const string ClipboardFormat_Cut = "IPackageDesignerItem_Cut";
        private const string ClipboardFormat_Copy = "IPackageDesignerItem_Copy";

        private (Guid Token, IPackageDesignerItem Item) _clipboardItem;
    }
}
