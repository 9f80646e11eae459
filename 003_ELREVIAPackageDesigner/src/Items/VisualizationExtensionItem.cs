/*
 * Visualization extension entry with an annotation, repository, company, version, name, folder
 * path and HTML5 control flag. It requires installer version PackageManager3440. The long
 * constructor seeds the property values, and the short one passes nulls for all of them. The item
 * subscribes to its Html5Control property. When that property's Data changes to a non-empty value,
 * it sends a VisuReferenceRequiredMessage for Visu4200 through the messenger. The message carries
 * a callback that asks the user with a Yes/No prompt. AllowedChildNodes gives the base class the
 * element names that this item accepts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using _3S.ElreVia.Core;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class VisualizationExtensionItem : AbstractPathBasedItem
{
    public override string DisplayName => Resources.VisualizationExtensionName;

    public override ItemType ItemType => ItemType.VisualizationExtension;

    public override Version RequiredInstallerVersion => VersionUtils.PackageManager3440;

    public override string SerializationName => "VisualizationExtension";
    /// <summary>
    /// The tree node shows the extension's Name property.
    /// </summary>
    public override string NodeInfo => this.GetPropertyValue("Name");
    /// <summary>
    /// The accepted child element names; each matches a property key from GetValues.
    /// </summary>
    private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
    {
        "Annotation",
        "Repository",
        "Company",
        "Version",
        "Name",
        "Path",
        "Html5Control"
    };

    protected override HashSet<string> AllowedChildNodes => s_allowedChildNodes;

    public VisualizationExtensionItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IDialogService dialogService, IMessenger messenger)
        : this(parent, itemProvider, context, dialogService, messenger, null, null, null, null, null, null, null)
    {
    }

    public VisualizationExtensionItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger, string annotation, string vendor, string name, string repo, string version, string path, bool? html5control)
        : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, annotation, vendor, name, repo, version, path, html5control), messenger)
    {
        // GetValues always yields Html5Control, so the handler is attached on every construction.
        if (this.GetProperty<BooleanPropertyValue>("Html5Control", out var property))
        {
            property.PropertyChanged += Html5ControlPropertyChanged;
        }
    }

    /// <summary>
    /// The arguments are not in yield order: vendor fills Company and repo fills Repository.
    /// </summary>
    private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string annotation, string vendor, string name, string repo, string version, string path, bool? html5control)
    {
        yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation", annotation);
        yield return new TextPropertyValue(Resources.Repository, Resources.Desc_VisualizationExtension_Repository, true, true, "Repository", repo);
        yield return new TextPropertyValue(Resources.Company, Resources.Desc_VisualizationExtension_Company, true, true, "Company", vendor);
        yield return new TextPropertyValue(Resources.Version, Resources.Desc_VisuExtension_Version, true, true, "Version", version);
        yield return new TextPropertyValue(Resources.Name, Resources.Desc_VisualizationExtension_Name, true, true, "Name", name);
        yield return new FolderPropertyValue(Resources.PathName, Resources.Desc_VisualizationExtension_Path, true, true, "Path", dialogService, path, true);
        yield return new BooleanPropertyValue(Resources.Html5Control, Resources.Desc_VisualizationExtension_Html5Control, false, true, "Html5Control", html5control);
    }

    private void Html5ControlPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        BooleanPropertyValue booleanPropertyValue = sender as BooleanPropertyValue;
        // Only "Data" change notifications with a non-empty Value trigger the message. A sender
        // that is not a BooleanPropertyValue gives null and is ignored.
        if (e.PropertyName == "Data" && !string.IsNullOrEmpty(booleanPropertyValue?.Value))
        {
            // The callback returns true only when the user answers Yes, which is also the prompt's
            // default result. The prompt text names Html5Control and Visu4200.
            base.Messenger.Send(new VisuReferenceRequiredMessage(VersionUtils.Visu4200)
            {
                PromptForVisuReferenceFunc = (Version version) => ((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(string.Format(Resources.RaiseVisReferenceFor, Resources.Html5Control, VersionUtils.Visu4200, VersionUtils.Visu4200), PromptChoice.YesNo, PromptResult.Yes, Resources.DoNotShowThisMessageAgain) == PromptResult.Yes
            });
        }
    }
}
