using System.Collections.Generic;
using System.IO;
using _3S.ElreVia.Core;
using ELREVIA.PackageDesigner;

namespace ElreVia.Tests
{
    /// <summary>
    /// Answers every dialog as if the user cancelled it, unless a test set an answer: the file to open or save, the
    /// prompt answers and the inputs in order, the signing configuration. Keeps the errors and prompts shown.
    /// </summary>
    internal sealed class TestDialogService : IDialogService
    {
        public List<string> Errors { get; } = new List<string>();

        public List<string> Prompts { get; } = new List<string>();

        public string OpenFile { get; set; }

        /// <summary>The filter index the user picks with OpenFile; null keeps the dialog's default.</summary>
        public int? FilterIndex { get; set; }

        /// <summary>The filters the file dialogs offered, in order.</summary>
        public List<string> Filters { get; } = new List<string>();

        public string SaveAsFile { get; set; }

        public Queue<PromptResult> Answers { get; } = new Queue<PromptResult>();

        /// <summary>The signing configuration the user enters (file, password, time stamp URL); null cancels.</summary>
        public string[] Signing { get; set; }

        public bool SelectFile(out FileInfo file, out int filterIndex, string filter = null, int defaultFilterIndex = 1)
        {
            Filters.Add(filter);
            file = OpenFile == null ? null : new FileInfo(OpenFile);
            filterIndex = FilterIndex ?? defaultFilterIndex;
            return file != null;
        }

        public bool SaveFile(out FileInfo file, string filter)
        {
            file = SaveAsFile == null ? null : new FileInfo(SaveAsFile);
            return file != null;
        }

        public bool SelectDirectory(out DirectoryInfo directory)
        {
            directory = null;
            return false;
        }

        /// <summary>What the user enters in the input dialogs, in order; none left cancels.</summary>
        public Queue<string> Inputs { get; } = new Queue<string>();

        public bool GetInput(string title, string message, string[] choices, bool isEditable, ref string value)
        {
            if (Inputs.Count == 0)
                return false;
            value = Inputs.Dequeue();
            return true;
        }

        public void ShowErrorMessage(string text, string messageKey = null) => Errors.Add(text);

        public PromptResult ShowPromptMessage(string text, PromptChoice choice, PromptResult defaultResult, string messageKey = null)
        {
            Prompts.Add(text);
            return Answers.Count > 0 ? Answers.Dequeue() : defaultResult;
        }

        public bool UpdateSigningConfiguration(ref string pkcs12File, ref string password, ref string tsaTimestampUrl)
        {
            if (Signing == null)
            {
                return false;
            }
            pkcs12File = Signing[0];
            password = Signing[1];
            tsaTimestampUrl = Signing[2];
            return true;
        }
    }
}
