/*
 * Uninstallation variant of AbstractInstallation. It sets only the serialization name and item
 * type; everything else is inherited.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class UninstallationItem : AbstractInstallation
{
    public override string SerializationName => "Uninstallation";

    public override ItemType ItemType => ItemType.Uninstallation;

    public UninstallationItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger)
        : base(parent, itemProvider, context, messenger)
    {
    }
}
