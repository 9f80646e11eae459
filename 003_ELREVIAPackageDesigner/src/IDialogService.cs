/*
 * Wraps user dialogs so that properties can ask for files, folders, input, messages and signing
 * settings. Each bool method reports whether the user confirmed. FilePropertyValue and
 * FolderPropertyValue read the out values only when it returns true.
 */
using System.IO;
using _3S.ElreVia.Core;

namespace ELREVIA.PackageDesigner
{
    public interface IDialogService
    {
        bool SelectFile(out FileInfo file, out int filterIndex, string filter = null, int defaultFilterIndex = 1);
        bool SaveFile(out FileInfo file, string filter);
        bool SelectDirectory(out DirectoryInfo directory);
        bool GetInput(string title, string message, string[] choices, bool isEditable, ref string value);
        void ShowErrorMessage(string text, string messageKey = null);

        PromptResult ShowPromptMessage(string text, PromptChoice choice, PromptResult defaultResult,
            string messageKey = null);

        bool UpdateSigningConfiguration(ref string pkcs12File, ref string password, ref string tsaTimestampUrl);
    }
}
