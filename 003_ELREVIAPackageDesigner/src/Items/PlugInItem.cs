/*
 * Defines a plug-in package item with a main assembly path, an optional 64-bit path and an
 * annotation. Reading resolves a relative Path against the working directory; if the x64 subfolder
 * beside that path holds a matching file, reading fills the 64-bit path as well. Checking
 * validates both assemblies and then compares them. Packing copies each assembly under the item's
 * tree path, the 64-bit one into an x64 subfolder. Choosing a new source outside deserialization
 * can add a profile-change item to the parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class PlugInItem : AbstractPathBasedItem
	{
		public override string DisplayName
		{
			get
			{
				return Resources.PlugInItemName;
			}
		}

		public override ItemType ItemType
		{
			get
			{
				return ItemType.PlugIn;
			}
		}

		public override string SerializationName
		{
			get
			{
				return "PlugIn";
			}
		}

		/// <summary>
		/// XML node name of the 64-bit path, shared by the allowed-node set and the property list
		/// so the two cannot drift apart.
		/// </summary>
		private const string XmlTag_Path64 = "Pathx64";
		private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
		{
			"Path",
			XmlTag_Path64,
			"Annotation",
		};

		public PlugInItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
			: base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService), messenger)
		{ }

		public override string GetTreePath()
		{
			return this.GetDefaultTreePath();
		}

		public override void Deserialize(XElement element)
		{
			if (element == null || element.Name != SerializationName)
				return;
			try
			{
				// Set before reading so that OnSourceChanged does not prompt while sources are
				// restored; the finally block resets it even if reading throws.
				_duringDeserialization = true;
				DeserializeProperties(element);

				if (this.GetProperty("Path", out PathBasedPropertyValue path))
				{
					// Rooted paths and empty values are left as read, and only a relative path is
					// resolved. Example: with working directory C:\Pkg and Path bin\P.dll, the
					// source becomes C:\Pkg\bin\P.dll and ItemName is then looked up inside
					// C:\Pkg\bin\x64.
					if (!string.IsNullOrEmpty(path.Value) && !Path.IsPathRooted(path.Value))
					{
						string source = Path.Combine(_context.WorkingDirectory, path.Value);
						path.Source = source;
						string path64Name = Path.Combine(Path.GetDirectoryName(source), "x64", path.ItemName);
						if (AuthFile.Exists(path64Name) && this.GetProperty(XmlTag_Path64, out FilePropertyValue prop))
							prop.Source = path64Name;
					}
				}
			}
			finally
			{
				_duringDeserialization = false;
			}
		}

		public override void PackContentToPackage(string baseDir)
		{
			// Looks the properties up by display name rather than serialization name;
			// SingleOrDefault yields null when none matches and throws when more than one does.
			FilePropertyValue sourcePath = PropertyValues.SingleOrDefault(pv => pv is FilePropertyValue && pv.Name == Resources.PlugInPathName) as FilePropertyValue;
			FilePropertyValue sourcePath64 = PropertyValues.SingleOrDefault(pv => pv is FilePropertyValue && pv.Name == Resources.Pathx64Name) as FilePropertyValue;

			string source = sourcePath?.Source;
			string source64 = sourcePath64?.Source;

			// CopyContent skips a source whose file does not exist, so a 64-bit path that is not
			// set simply copies nothing.
			ContentPacker.CopyContent(this, source, baseDir);
			ContentPacker.CopyContent(this, source64, baseDir, true);

			base.PackContentToPackage(baseDir);
		}

		public override ICollection<IMessage> Check()
		{
			ICollection<IMessage> messages = base.Check();

			this.GetProperty("Path", out FilePropertyValue sourcePath);
			string source = sourcePath.Source;
			// The main assembly is validated only when its file exists, and a message is recorded
			// whenever validation fails or returns a message.
			if (AuthFile.Exists(source) && (!PlugInUtils.CheckIfFileIsValidPlugIn(source, sourcePath.Name, false, out IMessage message) || message != null))
				messages.Add(message);

			this.GetProperty(XmlTag_Path64, out FilePropertyValue sourcePath64);
			string source64 = sourcePath64.Source;
			// The 64-bit path is checked even when it is not set, with the 64-bit flag passed as
			// true.
			if (!PlugInUtils.CheckIfFileIsValidPlugIn(source64, sourcePath64.Name, true, out message) || message != null)
				messages.Add(message);

			// The comparison of the two assemblies runs last and adds its own message when they do
			// not match.
			if (!PlugInUtils.VerifyEqualPlugIns(source, source64, out message))
				messages.Add(message);

			return messages;
		}

		protected override void OnSourceChanged(object sender, PropertyValueChangedEventArgs e)
		{
			base.OnSourceChanged(sender, e);
			if (!_duringDeserialization)
			{
				FilePropertyValue prop = sender as FilePropertyValue;
				// The prompt appears only when the new source yields a type GUID and version;
				// answering Yes adds a ProfileChangeItem to this item's parent, carrying those
				// values as strings.
				if (prop != null && Metadata.GetTypeGuidAndVersion(prop.Source, out Guid guid, out Version version))
				{
					if (((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(Resources.PromptForProfileChange, PromptChoice.YesNo, PromptResult.Yes, "CreateProfileChange") == PromptResult.Yes)
						Parent.AddChild(new ProfileChangeItem(Parent, _itemProvider, _context, Messenger, guid.ToString(), version.ToString()));
				}
			}
		}

		private static IList<IPropertyValue> GetValues(IDialogService dialogService)
		{
			return new List<IPropertyValue>
			{
				new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
				new FilePropertyValue(Resources.PlugInPathName, Resources.PlugInPathDescription, true, true, "Path", FileFilters.PlugIn, null, dialogService, false, 1),
				new FilePropertyValue(Resources.Pathx64Name, Resources.Pathx64Description, false, false, XmlTag_Path64, FileFilters.PlugIn, null, dialogService, false, 1),
			};
		}

		protected override HashSet<string> AllowedChildNodes
		{
			get
			{
				return s_allowedChildNodes;
			}
		}

		/// <summary>
		/// Copies one assembly into the package, choosing between reference checking and a
		/// whole-folder copy by processor architecture.
		/// </summary>
		private static class ContentPacker
		{
			internal static void CopyContent(IPackageDesignerItem item, string source, string baseDir, bool is64Bit = false)
			{
				if (AuthFile.Exists(source))
				{
					string destinationRoot;
					if (is64Bit)
						destinationRoot = Path.Combine(baseDir, item.GetTreePath(), "x64");
					else
						destinationRoot = Path.Combine(baseDir, item.GetTreePath());

					// The architecture of the running host, or None when there is no entry
					// assembly.
					var processorArchitecture = Assembly.GetEntryAssembly()?.GetName()?.ProcessorArchitecture ?? ProcessorArchitecture.None;

					Directory.CreateDirectory(destinationRoot);

					// GetAssemblyName throws BadImageFormatException for a file that is not a .NET
					// assembly.
					var plugInArchitecture = AssemblyName.GetAssemblyName(source).ProcessorArchitecture;
					// An assembly that matches the host or is built as MSIL goes through reference
					// checking. Any other assembly has its whole source folder copied instead; for
					// example, an X86 plug-in under an Amd64 host is copied as a folder.
					if (plugInArchitecture == processorArchitecture || plugInArchitecture == ProcessorArchitecture.MSIL)
					{
						PlugInUtils.CheckAssemblyReferences(item, baseDir, source, true, true, is64Bit);
					}
					else
					{
						DirectoryUtils.CopyPlugInDirectory(Path.GetDirectoryName(source), destinationRoot);
					}
				}
			}
		}
	}
}
