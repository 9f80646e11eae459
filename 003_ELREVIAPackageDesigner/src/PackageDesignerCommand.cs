/*
 * Exposes the package designer as a standard command of the host. Its properties supply the
 * category, the resource-based name, description and icon. ExecuteBatch opens the designer view in
 * the engine's frame and makes it active. The engine and message service can be injected through
 * the second constructor. When either is null, the property getters use APEnvironment instead, so
 * the parameterless constructor always works against the environment's instances.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Views;

namespace ELREVIA.PackageDesigner
{
    [TypeGuid("{883B4DA5-C99A-44EA-A10A-28BB936D145C}")]
    public sealed class PackageDesignerCommand : IStandardCommand
    {
        private readonly IEngine _engine;
        private readonly IMessageServiceWithKeys _messageService;
        private static readonly Guid GUID_INSTALLATIONCOMMANDCATEGORY = new Guid("{5D307819-752A-4ea4-BCAC-D96D23491133}");
        private static readonly string[] BATCH_COMMAND = new[] { "tools", "packagedesigner" };

        private IEngine Engine
        {
            get
            {
                // Read on each access, so a null injected engine follows whatever APEnvironment
                // holds at call time.
                return _engine ?? APEnvironment.Engine;
            }
        }

        private IMessageServiceWithKeys MessageService
        {
            get
            {
                return _messageService ?? APEnvironment.MessageService;
            }
        }

        public PackageDesignerCommand() : this(null, null)
        { }

        public PackageDesignerCommand(IEngine engine, IMessageServiceWithKeys messageService)
        {
            _engine = engine;
            _messageService = messageService;
        }

        /// <summary>
        /// Empty, which matches ExecuteBatch accepting only zero arguments.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        [ExcludeFromCodeCoverage]
        public void AddedToUI()
        { }

        [ExcludeFromCodeCoverage]
        public void RemovedFromUI()
        { }

        public Guid Category
        {
            get
            {
                return GUID_INSTALLATIONCOMMANDCATEGORY;
            }
        }

        public string Name
        {
            get
            {
                return Properties.Resources.PackageDesignerCommandName;
            }
        }

        public string Description
        {
            get
            {
                return Properties.Resources.PackageDesignerCommandDescription;
            }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get { return ELREVIA.PackageDesigner.Properties.Resources.PackageDesigner; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// The command appears in menus and toolbars but never in context menus.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            // Any argument is rejected; for example, two arguments give
            // BatchTooManyArgumentsException with count 2 against the allowed 0.
            if (0 != arguments.Length)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            // Without a frame there is no UI to open a view in, so non-interactive batch runs fail
            // here.
            if (Engine?.Frame == null)
            {
                throw new BatchInteractiveException(BatchCommand);
            }

            IView view = Engine.Frame.OpenView(PackageDesignerViewFactory.TypeGuid, null);
            // A null view is skipped silently; only a failure while activating the view is
            // reported, under its own message key.
            if (view != null)
            {
                try
                {
                    Engine.Frame.ActiveView = view;
                }
                catch (Exception ex)
                {
                    MessageService?.Error(ex.Message, "PackageDesignerGeneralErrorInView");
                }
            }
        }
    }
}
