/*
 * Path-based item for a visualization style file, with an annotation and a path, that requires
 * installer version PackageManager3440. The short constructor delegates to the long one with a
 * null annotation and a null path. GetValues creates the two properties, and the Path property
 * restricts selection to the visualization style file filter.
 */
using System;
using System.Collections.Generic;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class VisualizationStyleItem : AbstractPathBasedItem
{
    public override ItemType ItemType => ItemType.VisualizationStyle;

    public override string DisplayName => Resources.VisualizationStyleName;

    public override Version RequiredInstallerVersion => VersionUtils.PackageManager3440;

    public override string SerializationName => "VisualizationStyle";

    public VisualizationStyleItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
        : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null, null)
    {
    }

    /// <summary>
    /// The anno and visuStyle arguments seed the Annotation and Path properties respectively.
    /// </summary>
    public VisualizationStyleItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger, string anno, string visuStyle)
        : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, anno, visuStyle), messenger)
    {
    }

    private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string anno, string visuStyle)
    {
        yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation", anno);
        yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_VisuStyle, true, true, "Path", FileFilters.VisuStyle, visuStyle, dialogService, true);
    }
}
