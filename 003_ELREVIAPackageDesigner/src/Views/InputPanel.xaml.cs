/*
 * Modal prompt that shows a question, fills its value box with the given choices and starting
 * answer, and, on OK, copies the box's text into Text and closes with a true dialog result;
 * otherwise Text stays unset.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace ELREVIA.PackageDesigner.Views
{
    [ExcludeFromCodeCoverage]
    public partial class InputPanel : Window
    {
        public string Text { get; set; }

        public InputPanel(string title, string question, string answer, string[] choices, bool isEditable)
        {
            InitializeComponent();

            Title = title;
            messageTextBlock.Text = question;

            valueBox.ItemsSource = choices ?? new string[0];
            valueBox.IsEditable = isEditable;
            valueBox.Text = answer;
            valueBox.Focus();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Text = valueBox.Text;
            DialogResult = true;
        }
    }
}
