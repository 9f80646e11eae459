using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using _3S.ElreVia.Core;
using ELREVIA.PackageDesigner.Views;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// Realizes user interaction with e.g. dialogs or messages.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class DialogService : IDialogService
    {
        /// <summary>
        /// Shows a file dialog that allows the user to select a file.
        /// </summary>
        /// <param name="file">The file path of the file selected by the user, or <c>null</c> if the user canceled the dialog.</param>
        /// <param name="filterIndex">Index of the selected filter.</param>
        /// <param name="filter">The file filter.</param>
        /// <param name="defaultFilterIndex">Index of the default filter.</param>
        /// <returns><c>True</c> if the user selected something, otherwise <c>false</c>.</returns>
        public bool SelectFile(out FileInfo file, out int filterIndex, string filter, int defaultFilterIndex = 1)
        {
            // FilterIndex is one-based, so the default of 1 selects the first entry of the filter.
            // A null filter is passed on as an empty string.
            var openFileDialog = new OpenFileDialog
            {
                Filter = filter ?? string.Empty,
                FilterIndex = defaultFilterIndex
            };

            // ShowDialog returns a nullable bool. Only an explicit true counts as a selection;
            // false and null are both treated as cancel.
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                file = new FileInfo(openFileDialog.FileName);
                filterIndex = openFileDialog.FilterIndex;
                return true;
            }
            else
            {
                file = null;
                // The filter index is set on cancel as well, so the out parameter always holds a
                // defined value.
                filterIndex = openFileDialog.FilterIndex;
                return false;
            }
        }

        /// <summary>
        /// Shows a file dialog that allows the user to save a file.
        /// </summary>
        /// <param name="file">The file path of the file selected by the user, or <c>null</c> if the user canceled the dialog.</param>
        /// <param name="filter">The file filter.</param>
        /// <returns><c>True</c> if the user selected something, otherwise <c>false</c>.</returns>
        public bool SaveFile(out FileInfo file, string filter)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = filter ?? string.Empty,
            };

            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                file = new FileInfo(saveFileDialog.FileName);
                return true;
            }
            else
            {
                file = null;
                return false;
            }
        }

        /// <summary>
        /// Shows a folder dialog that allows the user to select a folder.
        /// </summary>
        /// <param name="directory">The directory selected by the user, or <c>null</c> if the user canceled the dialog.</param>
        /// <returns><c>True</c> if the user selected something, otherwise <c>false</c>.</returns>
        public bool SelectDirectory(out DirectoryInfo directory)
        {
            // Uses the Windows Forms folder picker because WPF on .NET Framework has no folder
            // dialog. Only DialogResult.OK counts as a selection.
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                directory = new DirectoryInfo(folderDialog.SelectedPath);
                return true;
            }

            directory = null;
            return false;
        }

        /// <summary>
        /// Shows an input dialog with a single text field and {OK} and {Cancel} button controls that retrieves
        /// the user's input.
        /// </summary>
        /// <param name="title">The title to display in the dialog’s title bar.</param>
        /// <param name="message">The message to display in the dialog.</param>
        /// <param name="choices">The collection of choices to show.</param>
        /// <param name="isEditable">If <c>true</c>, the user can enter custom value.</param>
        /// <param name="value">In: the default value to use in the dialog. Out: the value entered by the user.</param>
        /// <returns><c>True</c> if the user entered something, otherwise <c>false</c>.</returns>
        public bool GetInput(string title, string message, string[] choices, bool isEditable, ref string value)
        {
            // The WPF main window becomes the owner when there is one.
            var inputPanel = new InputPanel(title, message, value, choices, isEditable)
            {
                Owner = Application.Current?.MainWindow
            };
            // handling for ProjectInfo dialog
            if (inputPanel.Owner == null && APEnvironment.FrameForm != null)
            {
                // Without a WPF main window, the host frame form's Win32 handle is made the owner.
                // This keeps the dialog modal to, and in front of, that window. It must be set
                // before ShowDialog.
                var helper = new WindowInteropHelper(inputPanel);
                helper.Owner = APEnvironment.FrameForm.Handle;
            }

            var result = inputPanel.ShowDialog();
            // The value is replaced only on confirm, so on cancel the caller keeps the default it
            // passed in.
            if (result == true)
                value = inputPanel.Text;

            return result == true;
        }

        /// <summary>
        /// Shows the signing configuration panel and passes this service so the panel can open its
        /// own dialogs. It uses the same owner handling as GetInput. The three ref values are
        /// overwritten only when the user confirms.
        /// </summary>
        public bool UpdateSigningConfiguration(ref string pkcs12File, ref string password, ref string tsaTimestampUrl)
        {
            var panel = new SigningConfigurationPanel(this, pkcs12File, password, tsaTimestampUrl)
            {
                Owner = Application.Current?.MainWindow
            };
            if (panel.Owner == null && APEnvironment.FrameForm != null)                      // handling for ProjectInfo dialog
            {
                var helper = new WindowInteropHelper(panel);
                helper.Owner = APEnvironment.FrameForm.Handle;
            }
            var result = panel.ShowDialog();
            if (result == true)
            {
                pkcs12File = panel.PKCS12File;
                password = panel.Password;
                tsaTimestampUrl = panel.TsaTimestampUrl;
            }
            return result == true;
        }

        /// <summary>
        /// Forwards to APUtils. The optional messageKey is passed through unchanged.
        /// </summary>
        public void ShowErrorMessage(string text, string messageKey = null)
        {
            APUtils.ShowErrorMessage(text, messageKey);
        }

        /// <summary>
        /// Forwards to APUtils and returns whatever result it reports.
        /// </summary>
        public PromptResult ShowPromptMessage(string text, PromptChoice choice, PromptResult defaultResult, string messageKey = null)
        {
            return APUtils.ShowPromptMessage(text, choice, defaultResult, messageKey);
        }
    }
}
