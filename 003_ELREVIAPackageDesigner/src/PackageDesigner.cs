/*
 * A Windows Forms user control that hosts a WPF package designer view inside an ElementHost and
 * presents it to the host frame as a view. The host's cut, copy, paste and delete command GUIDs
 * are mapped to the matching WPF ApplicationCommands, routed from the element that has focus in
 * the WPF view. A one-second timer asks the frame to refresh the caption, and the caption appends
 * the current package's name. When the frame closes this view, the view model's close command
 * runs, and the close is cancelled if a package is still loaded. The timer and frame events are
 * subscribed when the window handle is created and unsubscribed when it is destroyed.
 */
using _3S.ElreVia.Core.Views;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using ELREVIA.PackageDesigner.Items;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// Implement IView to add your own custom view in the application.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PackageDesigner : UserControl, IView
    {
        /// <summary>
        /// Both command methods compare the incoming commandGuid against these four values, and any
        /// other GUID is treated as unsupported.
        /// </summary>
        internal static readonly Guid GUID_CUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
        internal static readonly Guid GUID_COPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        internal static readonly Guid GUID_PASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        internal static readonly Guid GUID_DELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private Views.PackageDesignerView packageDesignerWpf;

        public PackageDesigner()
        {
            InitializeComponent();
        }

        public string Description => Properties.Resources.PackageDesignerCommandDescription;
        public string ToolTipText => Name;
        public Icon SmallIcon => Properties.Resources.PackageDesigner;
        public Icon LargeIcon => SmallIcon;
        public Control Control => this;
        public Control[] Panes => new Control[0];

        private System.Windows.Forms.Timer _timer;

        public string Caption
        {
            get
            {
                // For example, a package named Pump gives the caption resource followed by ":
                // Pump", while a null or whitespace name leaves the resource text unchanged.
                var result = Properties.Resources.PackageDesignerCaption;
                var packageName = GetCurrentPackageName();
                if (!string.IsNullOrWhiteSpace(packageName))
                {
                    result += ": " + packageName;
                }
                return result;
            }
        }

        public DockingPosition DefaultDockingPosition => DockingPosition.Floated;
        public DockingPosition PossibleDockingPositions => DockingPosition.All;
        

        /// <summary>
        /// Determines whether 'commandGuid' is supported and can be executed
        /// </summary>
        /// <param name="commandGuid"></param>
        /// <returns></returns>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Routing from the focused element lets the control that currently has focus in the
            // WPF view decide whether the command applies.
            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement(packageDesignerWpf);
            if (commandGuid == GUID_CUT)
                return System.Windows.Input.ApplicationCommands.Cut.CanExecute(null, focusedElement);
            if (commandGuid == GUID_COPY)
                return System.Windows.Input.ApplicationCommands.Copy.CanExecute(null, focusedElement);
            if (commandGuid == GUID_PASTE)
                return System.Windows.Input.ApplicationCommands.Paste.CanExecute(null, focusedElement);
            if (commandGuid == GUID_DELETE)
                return System.Windows.Input.ApplicationCommands.Delete.CanExecute(null, focusedElement);
            // Reporting false for unknown GUIDs tells the host that this view does not support
            // them.
            return false;
        }

        /// <summary>
        /// Executes the command defined by 'commandGuid' 
        /// </summary>
        /// <param name="commandGuid"></param>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            // The same focus lookup as in CanExecuteStandardCommand is used, so execution targets
            // the element that was queried, and unknown GUIDs do nothing.
            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement(packageDesignerWpf);
            if (commandGuid == GUID_CUT)
                System.Windows.Input.ApplicationCommands.Cut.Execute(null, focusedElement);
            else if (commandGuid == GUID_COPY)
                System.Windows.Input.ApplicationCommands.Copy.Execute(null, focusedElement);
            else if (commandGuid == GUID_PASTE)
                System.Windows.Input.ApplicationCommands.Paste.Execute(null, focusedElement);
            else if (commandGuid == GUID_DELETE)
                System.Windows.Input.ApplicationCommands.Delete.Execute(null, focusedElement);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The timer is enabled in InitializeComponent, but its ticks only update the caption
            // once this handler is attached here.
            _timer.Tick += OnTimerTick;

            // The close interception only works when the frame implements IFrame4, and otherwise
            // the view closes without running the close command.
            if (APEnvironment.Engine.Frame is IFrame4 iframe)
            {
                iframe.ViewClosing += OnViewClosing;
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // This mirrors the subscriptions in OnHandleCreated so the timer and frame stop
            // calling into a control whose handle is gone.
            _timer.Tick -= OnTimerTick;

            if (APEnvironment.Engine.Frame is IFrame4 iframe)
            {
                iframe.ViewClosing -= OnViewClosing;
            }
        }

        private void OnViewClosing(object sender, ViewCancelEventArgs e)
        {
            // The frame raises this event for every view, so events for other views are ignored.
            if (e.View != this)
                return;

            var pkgViewModel = packageDesignerWpf.DataContext as PackageDesignerViewModel;
            // With no data context or no loaded package there is nothing to close, so the view may
            // close.
            if (pkgViewModel?.Package == null)
                return;

            pkgViewModel.CloseCommand.Execute(null);
            // This loop blocks the handler until the close command finishes, pumping messages
            // every 100 ms so that the command and the UI can keep processing on this thread.
            while (pkgViewModel.CloseCommand.IsRunning)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }

            // A package that is still set after the command means closing did not complete, so the
            // frame is told to keep the view open.
            e.Cancel = pkgViewModel.Package != null;
        }

        private string GetCurrentPackageName()
        {
            var dataContext = packageDesignerWpf.DataContext as PackageDesignerViewModel;
            // The name comes from the first GeneralItem child's property called "Name", and a null
            // anywhere along this chain yields a null name.
            var nameProperty = dataContext?.Package?.Children?.OfType<GeneralItem>()
                .FirstOrDefault()?.PropertyValues?.FirstOrDefault(pv => pv.Name == "Name");
            return GetLocalizedOrValue(nameProperty);
        }

        private static string GetLocalizedOrValue(IPropertyValue propValue)
        {
            if (propValue == null) return null;
            // Localizable strings resolve to their value for the current language instead of the
            // raw Value.
            if (propValue is DesignerProperties.LocalizableStringProperty locProp)
            {
                return locProp.GetCurrentLocalizedValue();
            }
            return propValue.Value;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Updating the caption makes the frame re-read Caption, so package renames show up
            // within about one timer interval.
            APEnvironment.Engine.Frame.UpdateCaption(this);
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // The container owns the timer, so disposing it also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PackageDesigner));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.packageDesignerWpf = new ELREVIA.PackageDesigner.Views.PackageDesignerView();
            this._timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // elementHost
            // 
            resources.ApplyResources(this.elementHost, "elementHost");
            this.elementHost.BackColor = System.Drawing.Color.Transparent;
            this.elementHost.BackColorTransparent = true;
            this.elementHost.Name = "elementHost";
            this.elementHost.Child = packageDesignerWpf;
            // 
            // _timer
            // 
            this._timer.Enabled = true;
            this._timer.Interval = 1000;
            // 
            // PackageDesigner
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.elementHost);
            this.Name = "PackageDesigner";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }

        #endregion


    }
}
