/*
 * Routes package-designer messages to the host environment. The Add*Message helpers store a
 * message of the chosen severity in the shared message storage under the package designer
 * category. ShowErrorMessage and ShowPromptMessage go through the message service instead, and use
 * a common key when the caller passes none.
 */
using System.Diagnostics.CodeAnalysis;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner
{
    [ExcludeFromCodeCoverage]
    internal static class APUtils
    {
        /// <summary>
        /// Used by the Show* methods whenever messageKey is null, so all unkeyed dialogs share this
        /// one key.
        /// </summary>
        private const string DefaultMessageKey = "APUtils.MessageKey";

        private static IMessageStorage MessageStorage
        {
            get { return APEnvironment.MessageStorage; }
        }

        public static void AddInfoMessage(string text, bool clearMessages = false)
        {
            AddMessage(text, Severity.Information, clearMessages);
        }

        public static void AddWarningMessage(string text, bool clearMessages = false)
        {
            AddMessage(text, Severity.Warning, clearMessages);
        }

        public static void AddErrorMessage(string text, bool clearMessages = false)
        {
            AddMessage(text, Severity.Error, clearMessages);
        }

        public static void ShowErrorMessage(string text, string messageKey = null)
        {
            APEnvironment.MessageService.Error(text, messageKey ?? DefaultMessageKey);
        }

        public static PromptResult ShowPromptMessage(string text, PromptChoice choice, PromptResult defaultResult, string messageKey = null)
        {
            return APEnvironment.MessageService.Prompt(text, choice, defaultResult, messageKey ?? DefaultMessageKey);
        }

        private static void AddMessage(string text, Severity severity, bool clearMessages = false)
        {
            // The category is cleared before the new message is added, so with clearMessages true
            // the new message is the only one left in the category.
            if (clearMessages)
            {
                APEnvironment.MessageStorage.ClearMessages(PackageDesignerMessageCategory.Singleton);
            }

            var message = new PackageDesignerMessage(text, severity);
            MessageStorage.AddMessage(PackageDesignerMessageCategory.Singleton, message);
        }
    }
}
