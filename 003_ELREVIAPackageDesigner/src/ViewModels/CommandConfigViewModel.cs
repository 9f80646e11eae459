using System;
using ELREVIA.PackageDesigner.Properties;
using _3S.ElreVia.Core.Views;

namespace ELREVIA.PackageDesigner.ViewModels
{
    /// <summary>
    /// A host command in the command location dialog, or (without a host command) the placeholder that marks where
    /// the user's new command goes.
    /// </summary>
    public sealed class CommandConfigViewModel : MenuItemConfigViewModel
    {
        private readonly ICommandMenuItem _command;

        public CommandConfigViewModel(IPackageLocalization localization, PopupConfigViewModel parent, ICommandMenuItem command)
            : base(localization, parent)
        {
            _command = command;
            this.Name.Value = GetDisplayName();

            if (command != null)
            {
                this.Commands.Add(new VisualCommand(Resources.InsertCommandAbove, _ => InsertCommandAbove()));
                this.Commands.Add(new VisualCommand(Resources.InsertCommandBelow, _ => InsertCommandBelow()));
            }
        }

        /// <summary>
        /// Null for the placeholder.
        /// </summary>
        public Guid? CommandGuid => _command?.CommandGuid;

        public override bool IsUserItem => _command == null;

        /// <summary>
        /// Only the placeholder has a command position.
        /// </summary>
        public override InsertionPositionData GetCommandPosition() => IsUserItem ? Position : null;

        /// <summary>
        /// Places a new placeholder directly above this command.
        /// </summary>
        public void InsertCommandAbove()
        {
            InsertAbove(new CommandConfigViewModel(_localization, Parent, null), this);
        }

        /// <summary>
        /// Places a new placeholder directly below this command.
        /// </summary>
        public void InsertCommandBelow()
        {
            InsertBelow(new CommandConfigViewModel(_localization, Parent, null), this);
        }

        public override string ToString() => DisplayName;

        protected override string GetDisplayName() => _command != null ? _command.Name : Resources.Placeholder_CommandInsertionPoint;
    }
}
