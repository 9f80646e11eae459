/*
 * Defines a path-based package item for a library file plus an annotation, optionally preset with
 * a library path. When the source file changes outside deserialization and ends with the
 * source-library extension, the user is asked to confirm. Answering No clears the source again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class LibraryItem : AbstractPathBasedItem
	{
		public override string DisplayName
		{
			get
			{
				return Resources.LibraryItemName;
			}
		}

		public override ItemType ItemType
		{
			get
			{
				return ItemType.Library;
			}
		}

		public override string SerializationName
		{
			get
			{
				return "Library";
			}
		}

		/// <summary>
		/// Chains to the main constructor with no preset library.
		/// </summary>
		public LibraryItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
			: this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null)
		{ }

		public LibraryItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger, string library)
			: base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, library), messenger)
		{ }

		protected override void OnSourceChanged(object sender, PropertyValueChangedEventArgs e)
		{
			base.OnSourceChanged(sender, e);

			// Skipped while loading, so reading a saved package never prompts.
			if (!_duringDeserialization)
			{
				FilePropertyValue prop = sender as FilePropertyValue;
				if (prop != null)
				{
					// A null source skips the prompt entirely; the prompt carries a
					// don't-show-again option with its own keys, and only a No answer discards the
					// chosen file.
					if ((prop.Source?.EndsWith(Constants.SourceLibraryExtension) ?? false)
						&& ((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(Resources.NotASourceLib, PromptChoice.YesNo, PromptResult.No, Resources.DoNotShowThisMessageAgain, "AddSourceLibPrompt", "AddSourceLibPromptKey") == PromptResult.No)
					{
						// Setting the source again raises another change, but that new null source
						// fails the extension test, so no second prompt follows.
						prop.Source = null;
					}
				}
			}
		}

		private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string library)
		{
			// The library argument seeds the Path property and is null when the short constructor
			// is used.
			yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_Library, true, true, "Path", FileFilters.Library, library, dialogService, true, 1);
			yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
		}
	}
}
