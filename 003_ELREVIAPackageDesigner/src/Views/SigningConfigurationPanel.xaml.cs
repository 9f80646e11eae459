/*
 * Dialog for the signing settings: a PKCS#12 file path, its password and a timestamp URL,
 * prefilled with null inputs shown as empty strings. OK copies the fields into the public
 * properties and Clear sets all three to empty strings; both close with a true dialog result, so
 * callers tell them apart only by the values. Closing any other way leaves the properties null.
 */
using ELREVIA.PackageDesigner.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace ELREVIA.PackageDesigner.Views
{
    [ExcludeFromCodeCoverage]
    public partial class SigningConfigurationPanel : Window
    {
        private readonly IDialogService _dialogService;

        public SigningConfigurationPanel(IDialogService dialogService, string pkcs12File, string password, string tsaTimestampUrl)
        {
            InitializeComponent();

            Title = Properties.Resources.TitleSignConfig;

            _dialogService = dialogService;
            pkcs12FileTextBox.Text = pkcs12File ?? "";
            passwordBox.Password = password ?? "";
            tsaTimestampUrlTextBox.Text = tsaTimestampUrl ?? "";
        }

        public string PKCS12File { get; private set; }

        public string Password { get; private set; }

        public string TsaTimestampUrl { get; private set; }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            PKCS12File = pkcs12FileTextBox.Text;
            Password = passwordBox.Password;
            TsaTimestampUrl = tsaTimestampUrlTextBox.Text;
            DialogResult = true;
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            PKCS12File = "";
            Password = "";
            TsaTimestampUrl = "";
            DialogResult = true;
        }

        private void SelectFileClick(object sender, RoutedEventArgs e)
        {
            // The text box changes only when the dialog service reports that a file was chosen,
            // using its full path.
            if (_dialogService.SelectFile(out var file, out _, "PKCS#12 files|*.pfx|All Files|*.*"))
            {
                pkcs12FileTextBox.Text = file.FullName;
            }
        }
    }
}
