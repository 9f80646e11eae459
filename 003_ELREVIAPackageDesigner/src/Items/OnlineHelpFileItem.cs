/*
 * Describes an online help file for one culture with three properties: an annotation, a culture
 * picked from every culture the runtime knows, and a file path picked through the dialog service.
 * The path-based base class receives these values from GetValues, and through AllowedChildNodes it
 * receives the XML child names this item accepts. GetTreePath appends the selected culture to the
 * base tree path, so help files for different cultures sit at different places.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class OnlineHelpFileItem : AbstractPathBasedItem
    {
        /// <summary>
        /// These names match the keys of the three properties built in GetValues, one for one.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>()
        {
            "Path",
            "Culture",
            "Annotation"
        };

        public override string SerializationName => "OnlineHelpFile";

        public override ItemType ItemType => ItemType.OnlineHelpFile;

        public OnlineHelpFileItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
            : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null, null)
        {
        }
        public OnlineHelpFileItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger, string culture, string onlineHelpFile)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, culture, onlineHelpFile), messenger)
        {
        }

        /// <summary>
        /// Finds the culture by type and display name. SingleOrDefault returns null when no such
        /// property exists and throws when more than one matches.
        /// </summary>
        public string? Culture => this.PropertyValues.SingleOrDefault(p => p is SelectionPropertyValue && p.Name == Resources.CultureString)?.Value;

        public override string GetTreePath()
        {
            // With Culture "de-DE" and a base path "Help", this gives "Help\de-DE" on Windows. A
            // null Culture makes Path.Combine throw ArgumentNullException.
            return Path.Combine(base.GetTreePath(), Culture!);
        }

        private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string? culture, string? onlineHelpFile)
        {
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
            // The choice list holds the name of each known culture, sorted with the default string
            // comparer.
            yield return new SelectionPropertyValue(Resources.CultureString, Resources.CultureDesc, true, true, "Culture", culture, CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name).OrderBy(s => s).ToArray());
            yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_OnlineHelpFile, true, true, "Path", FileFilters.OnlineHelpFile, onlineHelpFile, dialogService);
        }

        protected override HashSet<string> AllowedChildNodes => s_allowedChildNodes;
    }
}
