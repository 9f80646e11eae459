using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ELREVIA.PackageDesigner.Items;

namespace ELREVIA.PackageDesigner.Views
{
	[ExcludeFromCodeCoverage]
	public partial class ItemEditor
	{
		/// <summary>
		/// The item list is declared in XAML; only the culture columns of a table are built here.
		/// </summary>
		public ItemEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Keeps the columns after the Id column in step with the table's languages while the grid
		/// is shown: the neutral column first, then one per language.
		/// </summary>
		private void HandleEntriesLoaded(object sender, RoutedEventArgs e)
		{
			var grid = (DataGrid)sender;
			if (!(grid.DataContext is StringTableItemBase table))
				return;

			NotifyCollectionChangedEventHandler update = (s, a) => UpdateCultureColumns(grid, table);
			update(null, null);
			table.Languages.CollectionChanged += update;
			grid.Unloaded += (s, a) => table.Languages.CollectionChanged -= update;
		}

		private static void UpdateCultureColumns(DataGrid grid, StringTableItemBase table)
		{
			while (grid.Columns.Count > 1)
				grid.Columns.RemoveAt(1);

			grid.Columns.Add(CreateCultureColumn(table, string.Empty, Properties.Resources.Neutral));
			foreach (var language in table.Languages)
				grid.Columns.Add(CreateCultureColumn(table, language, language));
		}

		/// <summary>
		/// An empty culture stands for the neutral entry. String entries are edited as text; file
		/// entries show the file name and choose the file through the table's command for that
		/// culture (a click on the grid's new-row placeholder does nothing).
		/// </summary>
		private static DataGridColumn CreateCultureColumn(StringTableItemBase table, string culture, string header)
		{
			var isNeutral = string.IsNullOrEmpty(culture);
			if (!(table is FileTableItem fileTable))
				return new DataGridTextColumn { Header = header, Binding = new Binding(isNeutral ? "Neutral" : "Localized[" + culture + "]") };

			var command = fileTable.NewLocalizedFileSelectionCommand(culture);
			var button = new FrameworkElementFactory(typeof(Button));
			button.SetValue(DockPanel.DockProperty, Dock.Right);
			button.SetValue(ContentControl.ContentProperty, Properties.Resources.Browse);
			button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, a) =>
			{
				if (((FrameworkElement)s).DataContext is LocalizableString entry)
					command.Execute(entry);
			}));
			var text = new FrameworkElementFactory(typeof(TextBlock));
			text.SetBinding(TextBlock.TextProperty, new Binding(isNeutral ? "Neutral" : "Localized") { Converter = new LocalizedFileNameConverter(), ConverterParameter = culture });
			var panel = new FrameworkElementFactory(typeof(DockPanel));
			panel.AppendChild(button);
			panel.AppendChild(text);
			return new DataGridTemplateColumn { Header = header, CellTemplate = new DataTemplate { VisualTree = panel } };
		}
	}
}
