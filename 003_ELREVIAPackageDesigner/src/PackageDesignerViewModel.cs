/*
 * Drives a package editor. It holds the package being edited, the archive it saves to and the
 * signing settings, and exposes seven async commands to create, open, check, save, sign and close
 * it. Opening unzips an archive into a temporary folder and builds a fresh package item from it.
 * Saving writes a manifest and the content into another temporary folder, zips it, optionally
 * signs it and moves it over the target file. Every command runs through TryInvoke or
 * TryInvokeLengthyOperation, which report errors and then refresh every command's can-execute
 * state, and actions that drop the package first go through MaybePromptSave.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using System;
using _3S.ElreVia.Utilities;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner
{
    public sealed class PackageDesignerViewModel : ObservableRecipient
    {
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Null while no package is loaded; the Save, SaveAs, Close, Check and Signing commands can
        /// execute only while it is set.
        /// </summary>
        private PackageItem _package;
        /// <summary>
        /// Full path of the archive that saves go to. It is null for a package made by New, which
        /// makes Save ask for a path through SaveAs.
        /// </summary>
        private string _packageFile;

        /// <summary>
        /// Signing settings that ConfigureSigning edits in place and Close resets to null; a
        /// package is signed only when both the certificate file and its password are non-blank.
        /// </summary>
        private string _pkcs12File;
        private string _pkcs12FilePassword;
        private string _tsaTimestampUrl;

        /// <summary>
        /// UTC time of the last completed save. MaybePromptSave compares it before and after a save
        /// to learn whether the save finished, because Save reports its own errors instead of
        /// throwing.
        /// </summary>
        private DateTime _lastSave = DateTime.MinValue;

        public PackageItem Package
        {
            get => _package;
            private set => SetProperty(ref _package, value);
        }

        public AsyncRelayCommand NewCommand { get; }
        public AsyncRelayCommand OpenCommand { get; }
        public AsyncRelayCommand SaveCommand { get; }
        public AsyncRelayCommand SaveAsCommand { get; }
        public AsyncRelayCommand CloseCommand { get; }
        public AsyncRelayCommand CheckCommand { get; }
        public AsyncRelayCommand SigningCommand { get; }

        public PackageDesignerViewModel()
            : this(WeakReferenceMessenger.Default, new DialogService())
        {
        }

        public PackageDesignerViewModel(IMessenger messenger, IDialogService dialogService)
            : base(messenger)
        {
            _dialogService = dialogService;

            NewCommand = new AsyncRelayCommand(() => TryInvoke(() => CreateNewPackage()));
            // If opening fails, Close runs as the error handler to drop whatever was half built;
            // it may itself ask to save a package that is still loaded.
            OpenCommand = new AsyncRelayCommand(() => TryInvokeLengthyOperation(Open, Properties.Resources.OpeningPackage, _ => Close()));
            SaveCommand = new AsyncRelayCommand(() => TryInvokeLengthyOperation(Save, Properties.Resources.SavingPackage), () => Package != null);
            SaveAsCommand = new AsyncRelayCommand(() => TryInvokeLengthyOperation(SaveAs, Properties.Resources.SavingPackage), () => Package != null);
            CloseCommand = new AsyncRelayCommand(() => TryInvoke(Close), () => Package != null);
            CheckCommand = new AsyncRelayCommand(() => TryInvokeLengthyOperation(Check, Properties.Resources.CheckingPackage), () => Package != null);
            SigningCommand = new AsyncRelayCommand(() => TryInvoke(ConfigureSigning), () => Package != null);
        }

        public IMessenger GetMessenger() => Messenger;

        /// <summary>
        /// Returns true when the caller may go on to replace or drop the package: no package is
        /// loaded, the user chose No, or the user chose Yes and the save completed. Cancel, a
        /// cancelled Save As dialog or a failed save give false.
        /// </summary>
        private async Task<bool> MaybePromptSave()
        {
            if (Package == null)
                return true;

            var promptResult = _dialogService.ShowPromptMessage(Properties.Resources.PromptSaveChanges, PromptChoice.YesNoCancel, PromptResult.Yes, "PackageDesignerViewModel.PromptSave");

            switch (promptResult)
            {
                case PromptResult.Yes:
                    var lastSaveOld = _lastSave;
                    await Save();
                    // Example: _lastSave is MinValue and the save succeeds, so it becomes the
                    // current UTC time and true is returned. If Save returned early or caught an
                    // error, the two values are equal and false is returned.
                    return _lastSave > lastSaveOld;

                case PromptResult.No:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces the current package with a fresh one whose item provider works in
        /// workingDirectory: Open passes the folder it extracted, New passes null. promptSave is
        /// false when the caller has already asked.
        /// </summary>
        private async Task CreateNewPackage(bool promptSave = true, string workingDirectory = null)
        {
            if (promptSave && !await MaybePromptSave())
                return;

            if (Package != null)
                Package.IsActive = false;

            // _packageFile is cleared here, so a caller that loads from a file must set it again
            // afterwards.
            Package = null;
            _packageFile = null;

            var provider = new ItemProvider(Messenger) { WorkingDirectory = workingDirectory };
            Package = provider.CreatePackageDesignerItem(ItemType.Package) as PackageItem;

            Package.IsActive = true;
            Package.IsExpanded = true;

            Package.DeserializeFromWorkingDirectory();
        }

        private async Task Open()
        {
            if (!await MaybePromptSave())
                return;

            if (!_dialogService.SelectFile(out var packageFile, out _, FileFilters.Package))
                return;

            // Each archive that is opened gets its own randomly named folder under the temp path,
            // so packages opened one after another do not share files.
            var tempDirectoryPath = Path.Combine(Path.GetTempPath(), "PackageDesigner", "Package - " + Path.GetRandomFileName());

            await Task.Run(() => ZipUtils.Extract(tempDirectoryPath, packageFile.FullName));

            await CreateNewPackage(false, tempDirectoryPath);

            // Set only after CreateNewPackage, which clears it, and only if extraction and loading
            // did not throw.
            _packageFile = packageFile.FullName;
        }

        /// <summary>
        /// Runs the package's own check. If it returns any messages, all of them are listed in one
        /// error dialog and false stops the save; a null result counts as passing.
        /// </summary>
        private bool PreSaveCheck()
        {
            var checkMessages = Package?.Check();

            if (checkMessages != null && checkMessages.Count > 0)
            {
                var message = new StringBuilder();

                message.AppendLine(Properties.Resources.ErrorsFoundDuringCheck);

                foreach (var checkMessage in checkMessages)
                {
                    message.AppendLine("- " + checkMessage.Text);
                }

                _dialogService.ShowErrorMessage(message.ToString(), "PackageDesignerViewModel.CheckFailed");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the manifest and content in a temporary folder, zips and signs it, then puts it
        /// over the target file. Without a target path it defers to SaveAs, which calls back here
        /// once a path is set.
        /// </summary>
        private async Task Save()
        {
            if (_packageFile == null)
            {
                await SaveAs();
                return;
            }

            if (!PreSaveCheck())
                return;

            // The build folder has a random name under the temp path. The archive is the same path
            // plus '.package', a sibling of the folder, which keeps it out of the files being
            // zipped.
            var buildDirectory = Path.Combine(Path.GetTempPath(), "PackageDesigner", "Build - " + Path.GetRandomFileName());
            var manifestPath = Path.Combine(buildDirectory, "package.manifest");
            var tempPackageFile = buildDirectory + ".package";

            try
            {
                LongPathDirectory.CreateDirectory(buildDirectory, createWithSubDir: true);

                await Task.Run(() =>
                {
                    var doc = new XDocument();

                    // The package writes itself into the empty document, which is then saved as
                    // package.manifest in the build folder.
                    Package.Serialize(doc);

                    using (var fs = new AuthFileStream(manifestPath, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        doc.Save(fs);
                    }
                });

                Package.PackContentToPackage(buildDirectory);

                // The archive is zipped and signed beside the build folder; only then does it
                // replace the old one, so a failure leaves the old archive at the path.
                await Task.Run(() =>
                {
                    global::System.IO.Compression.ZipFile.CreateFromDirectory(buildDirectory, tempPackageFile);
                });

                // Replaces the file at tempPackageFile with its signed form, or leaves it unsigned
                // when no certificate is configured.
                SignPackageFile(tempPackageFile);

                if (AuthFile.Exists(_packageFile))
                {
                    AuthFile.Delete(_packageFile);
                }

                LongPathFile.Move(tempPackageFile, _packageFile);

                // Reached only after the move succeeded, so MaybePromptSave can tell that a save
                // completed.
                _lastSave = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                // The error is logged and shown here and not rethrown, so the command wrapper
                // reports nothing more.
                var message = string.Format(Properties.Resources.Error_CannotSavePackage_0, ex.Message);
                APUtils.AddErrorMessage(message);
                _dialogService.ShowErrorMessage(message, "PackageDesignerViewModel.Save.Error");
            }
            finally
            {
                // The build folder and archive are removed on success and on failure.
                if (LongPathDirectory.Exists(buildDirectory))
                {
                    LongPathDirectory.SafeDeleteDir(buildDirectory, true /*recurse*/);
                }
                LongPathFile.SafeDeleteFile(tempPackageFile);
            }
        }

        /// <summary>
        /// Checks first so the file dialog is not shown for a package that would fail. Once a path
        /// is chosen, Save runs with it and does the real work; cancelling the dialog leaves
        /// _packageFile unchanged.
        /// </summary>
        private async Task SaveAs()
        {
            if (!PreSaveCheck())
                return;

            if (_dialogService.SaveFile(out var file, FileFilters.Package))
            {
                _packageFile = file.FullName;
                await Save();
            }
        }

        private void SignPackageFile(string path)
        {
            if (!string.IsNullOrWhiteSpace(_pkcs12File) && !string.IsNullOrWhiteSpace(_pkcs12FilePassword))
            {
                global::System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;

                try
                {
                    // The PKCS#12 file is loaded into the user key set; a load error becomes an
                    // InvalidOperationException carrying a localized message.
                    certificate = new global::System.Security.Cryptography.X509Certificates.X509Certificate2(_pkcs12File, _pkcs12FilePassword, global::System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.UserKeySet);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(string.Format(Properties.Resources.Error_SignPackage_LoadPkcs12File0, ex.Message), ex);
                }

                var tempFile = path + "-orig";
                // The unsigned archive is moved aside so the signing engine can read it and write
                // the signed output under the original path. The moved copy is deleted afterwards,
                // whether or not signing worked.
                LongPathFile.Move(path, tempFile);

                try
                {
                    // A blank timestamp URL is passed on as null.
                    var timeStampAuthority = string.IsNullOrWhiteSpace(_tsaTimestampUrl) ? null : _tsaTimestampUrl;
                    APEnvironment.PackageEngine.SignPackageFile(tempFile, path, certificate, timeStampAuthority);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(string.Format(Properties.Resources.Error_SignPackage_Signing0, ex.Message), ex);
                }
                finally
                {
                    LongPathFile.SafeDeleteFile(tempFile);
                }
            }
        }

        /// <summary>
        /// Besides dropping the package, it forgets the target path and all signing settings, so
        /// the next package starts out unsigned.
        /// </summary>
        private async Task Close()
        {
            if (!await MaybePromptSave())
                return;

            if (Package != null)
            {
                Package.IsActive = false;
                Package = null;
            }

            _packageFile = null;
            _pkcs12File = null;
            _pkcs12FilePassword = null;
            _tsaTimestampUrl = null;
        }

        /// <summary>
        /// Clears earlier messages of the designer category, then runs the check on a worker
        /// thread. With no messages, a single information entry reports that the check passed.
        /// </summary>
        private async Task Check()
        {
            APEnvironment.MessageStorage.ClearMessages(PackageDesignerMessageCategory.Singleton);

            var checkResult = await Task.Run(() => Package?.Check());

            if (checkResult == null || checkResult.Count == 0)
            {
                APEnvironment.MessageStorage.AddMessage(PackageDesignerMessageCategory.Singleton, PackageDesignerMessage.Information(Properties.Resources.CheckWithoutErrors));
            }
            else
            {
                foreach (var message in checkResult)
                {
                    APEnvironment.MessageStorage.AddMessage(PackageDesignerMessageCategory.Singleton, message);
                }
            }
        }

        private Task ConfigureSigning()
        {
            // The fields are passed by reference, so the dialog updates them directly.
            _dialogService.UpdateSigningConfiguration(ref _pkcs12File, ref _pkcs12FilePassword, ref _tsaTimestampUrl);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts an engine progress operation labelled taskName that cannot be aborted, then runs
        /// task. On error it logs and shows the message and then runs errorHandlingTask; a null
        /// task does nothing.
        /// </summary>
        private async Task TryInvokeLengthyOperation(Func<Task> task, string taskName, Func<Exception, Task> errorHandlingTask = null)
        {
            if (task == null)
                return;

            var callback = APEnvironment.Engine.StartLengthyOperation();

            try
            {
                callback.Abortable = false;
                callback.NextTask(taskName);

                // Make sure the next code doesn't execute synchronously:
                await Task.Yield();

                await task();
            }
            catch (Exception ex)
            {
                APUtils.AddErrorMessage(ex.Message);
                _dialogService.ShowErrorMessage(ex.Message);

                if (errorHandlingTask != null)
                    await errorHandlingTask(ex);
            }
            finally
            {
                // After finishing the progress, every command re-queries CanExecute, because
                // Package may have changed and SetProperty raises only PropertyChanged.
                callback.Finish();

                NewCommand.NotifyCanExecuteChanged();
                OpenCommand.NotifyCanExecuteChanged();
                SaveCommand.NotifyCanExecuteChanged();
                SaveAsCommand.NotifyCanExecuteChanged();
                CloseCommand.NotifyCanExecuteChanged();
                CheckCommand.NotifyCanExecuteChanged();
                SigningCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Same error reporting and command refresh as TryInvokeLengthyOperation, without the
        /// progress operation.
        /// </summary>
        private async Task TryInvoke(Func<Task> task, Func<Exception, Task> errorHandlingTask = null)
        {
            if (task == null)
                return;

            try
            {
                // Make sure the next code doesn't execute synchronously:
                await Task.Yield();

                await task();
            }
            catch (Exception ex)
            {
                APUtils.AddErrorMessage(ex.Message);
                _dialogService.ShowErrorMessage(ex.Message);

                if (errorHandlingTask != null)
                    await errorHandlingTask(ex);
            }
            finally
            {
                NewCommand.NotifyCanExecuteChanged();
                OpenCommand.NotifyCanExecuteChanged();
                SaveCommand.NotifyCanExecuteChanged();
                SaveAsCommand.NotifyCanExecuteChanged();
                CloseCommand.NotifyCanExecuteChanged();
                CheckCommand.NotifyCanExecuteChanged();
                SigningCommand.NotifyCanExecuteChanged();
            }
        }
    }
}
