/*
 * Carries a required installer version to a message handler, plus optional callbacks the handler
 * may call when the installed version is lower or matches. The item-based constructor takes the
 * version from the item. By default it also builds a VersionTooLow callback that asks the user to
 * raise the version and returns true on Yes.
 */
using System;
using _3S.ElreVia.Core;

namespace ELREVIA.PackageDesigner.Messages
{
    public sealed class RequiredInstallerVersionMessage
    {
        public RequiredInstallerVersionMessage(Version requiredVersion)
        {
            RequiredVersion = requiredVersion;
        }

        /// <summary>
        /// A null source throws. Without a key, one is built from the item type, e.g.
        /// RequiredInstallerVersionMessage_TooLow_Exit for an Exit item, and the prompt receives
        /// that key plus '_Result' as well as the key itself. With promptForUpdate false,
        /// VersionTooLow stays null.
        /// </summary>
        public RequiredInstallerVersionMessage(IPackageDesignerItem source, bool promptForUpdate = true, string key = null)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            RequiredVersion = _source.RequiredInstallerVersion;
            if (promptForUpdate)
            {
                if (string.IsNullOrWhiteSpace(key))
                    key = $"{nameof(RequiredInstallerVersionMessage)}_TooLow_{source.ItemType}";
                // The prompt text is built once here, so later changes to the item's name or node
                // info do not alter it.
                var message = string.Format(Properties.Resources.Item_0_RequiresInstallerVersion_1_RaisePrompt, GetSourceInfo(), RequiredVersion);
                VersionTooLow = v =>
                    ((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(
                        message,
                        PromptChoice.YesNo,
                        PromptResult.Yes,
                        Properties.Resources.DoNotShowThisMessageAgain,
                        key + "_Result",
                        key)
                    == PromptResult.Yes;
            }
        }

        private readonly IPackageDesignerItem _source;

        /// <summary>
        /// required version to get this (running in another place, that does not support this feature)
        /// </summary>
        public Version RequiredVersion { get; }

        /// <summary>
        /// the handler may execute this functions
        /// </summary>
        public Func<Version, bool> VersionTooLow { get; set; }

        /// <summary>
        /// the handler may execute this functions
        /// </summary>
        public Action<Version> VersionMatches { get; set; }

        /// <summary>
        /// Returns the display name, followed by the trimmed NodeInfo in parentheses when that is
        /// not blank, e.g. 'Install (setup.exe)'.
        /// </summary>
        private string GetSourceInfo()
        {
            var nodeInfoPart = string.IsNullOrWhiteSpace(_source?.NodeInfo) ? "" : $" ({_source.NodeInfo.Trim()})";
            return $"{_source?.DisplayName}{nodeInfoPart}";
        }
    }
}
