using System.Collections.Generic;
using System.IO;
using _3S.ElreVia.Core;
using ELREVIA.PackageDesigner;

namespace ElreVia.Tests
{
    /// <summary>Answers every dialog as if the user cancelled it, and keeps the errors shown.</summary>
    internal sealed class TestDialogService : IDialogService
    {
        public List<string> Errors { get; } = new List<string>();

        public bool SelectFile(out FileInfo file, out int filterIndex, string filter = null, int defaultFilterIndex = 1)
        {
            file = null;
            filterIndex = defaultFilterIndex;
            return false;
        }

        public bool SaveFile(out FileInfo file, string filter)
        {
            file = null;
            return false;
        }

        public bool SelectDirectory(out DirectoryInfo directory)
        {
            directory = null;
            return false;
        }

        public bool GetInput(string title, string message, string[] choices, bool isEditable, ref string value) => false;

        public void ShowErrorMessage(string text, string messageKey = null) => Errors.Add(text);

        public PromptResult ShowPromptMessage(string text, PromptChoice choice, PromptResult defaultResult, string messageKey = null) => defaultResult;

        public bool UpdateSigningConfiguration(ref string pkcs11File, ref string password, ref string tsaTimestampUrl) => false;
    }
}
