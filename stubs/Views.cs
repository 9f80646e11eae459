// Host stand-in: the host IDE's views, its frame (the main window) and the frame's menu configuration, as far as the
// plug-ins use them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.Views;

namespace _3S.ElreVia.Core.Views
{
	[Flags]
	public enum DockingPosition
	{
		Floated = 1,
		All = 0xFF,
	}

	/// <summary>A view (document or tool window) that a plug-in shows in the frame.</summary>
	public interface IView
	{
		string Description { get; }

		string ToolTipText { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		Control Control { get; }

		Control[] Panes { get; }

		string Caption { get; }

		DockingPosition DefaultDockingPosition { get; }

		DockingPosition PossibleDockingPositions { get; }

		bool CanExecuteStandardCommand(Guid commandGuid);

		void ExecuteStandardCommand(Guid commandGuid);
	}

	/// <summary>Creates a view; the frame finds the factory by its [TypeGuid].</summary>
	public interface IViewFactory
	{
		Icon LargeIcon { get; }

		Icon SmallIcon { get; }

		string Description { get; }

		string Name { get; }

		IView Create();
	}

	public interface IFrame
	{
		/// <summary>Opens a view made by the factory with the given type GUID; null if there is no such factory.</summary>
		IView OpenView(Guid factoryGuid, string documentName);

		IView ActiveView { get; set; }

		/// <summary>Reads the view's caption again.</summary>
		void UpdateCaption(IView view);
	}

	public class ViewCancelEventArgs : CancelEventArgs
	{
		public ViewCancelEventArgs(IView view) => View = view;

		public IView View { get; }
	}

	public interface IFrame4 : IFrame
	{
		/// <summary>Raised before a view closes; a handler may cancel.</summary>
		event EventHandler<ViewCancelEventArgs> ViewClosing;
	}

	public interface IFrame7 : IFrame4
	{
		IMenuConfigurationService Configuration { get; }
	}

	public interface IMenuConfigurationService
	{
		/// <summary>The menu of the given profile (null: the current one) as loaded from the given file (null: the profile's own).</summary>
		IMenuConfiguration LoadMenuConfiguration(string profileName, string fileName);
	}

	public interface IMenuConfiguration
	{
		IEnumerable<IMenuItemBase> Items { get; }
	}

	/// <summary>An entry of the host's menu: a popup, a command or a separator.</summary>
	public interface IMenuItemBase
	{
	}

	public interface IPopupMenuItem : IMenuItemBase
	{
		IEnumerable<IMenuItemBase> Items { get; }

		IDictionary<CultureInfo, string> LocalizedNames { get; }

		string DefaultName { get; }
	}

	public interface ICommandMenuItem : IMenuItemBase
	{
		Guid CommandGuid { get; }

		string Name { get; }
	}
}

namespace _3S.ElreVia.HostStandIn
{
	/// <summary>
	/// The stand-in's main window: opens views through the registered view factories, keeps them and their captions,
	/// and serves the menu that the host registers in <see cref="MenuItems"/>.
	/// </summary>
	public class Frame : IFrame7, IMenuConfigurationService, IMenuConfiguration
	{
		public List<IView> Views { get; } = new List<IView>();

		public Dictionary<IView, string> Captions { get; } = new Dictionary<IView, string>();

		public List<IMenuItemBase> MenuItems { get; } = new List<IMenuItemBase>();

		public IView ActiveView { get; set; }

		public event EventHandler<ViewCancelEventArgs> ViewClosing;

		public IMenuConfigurationService Configuration => this;

		IEnumerable<IMenuItemBase> IMenuConfiguration.Items => MenuItems;

		public IView OpenView(Guid factoryGuid, string documentName)
		{
			var view = ComponentModel.Singleton.CreateInstance<IViewFactory>(factoryGuid)?.Create();
			if (view != null)
			{
				Views.Add(view);
			}
			return view;
		}

		public void UpdateCaption(IView view) => Captions[view] = view.Caption;

		/// <summary>Closes the view unless a ViewClosing handler cancels; true if it closed.</summary>
		public bool CloseView(IView view)
		{
			var args = new ViewCancelEventArgs(view);
			ViewClosing?.Invoke(this, args);
			if (args.Cancel)
			{
				return false;
			}
			Views.Remove(view);
			Captions.Remove(view);
			if (ActiveView == view)
			{
				ActiveView = null;
			}
			return true;
		}

		public IMenuConfiguration LoadMenuConfiguration(string profileName, string fileName) => this;
	}

	/// <summary>A popup of the host's menu: its entries, its names by culture and the name for other cultures.</summary>
	public class PopupMenuItem : IPopupMenuItem
	{
		public PopupMenuItem(string defaultName, params IMenuItemBase[] items)
		{
			DefaultName = defaultName;
			Items = items;
		}

		public IEnumerable<IMenuItemBase> Items { get; }

		public IDictionary<CultureInfo, string> LocalizedNames { get; } = new Dictionary<CultureInfo, string>();

		public string DefaultName { get; }
	}

	/// <summary>A command of the host's menu.</summary>
	public class CommandMenuItem : ICommandMenuItem
	{
		public CommandMenuItem(Guid commandGuid, string name)
		{
			CommandGuid = commandGuid;
			Name = name;
		}

		public Guid CommandGuid { get; }

		public string Name { get; }
	}

	/// <summary>A separator line of the host's menu.</summary>
	public class SeparatorMenuItem : IMenuItemBase
	{
	}
}
