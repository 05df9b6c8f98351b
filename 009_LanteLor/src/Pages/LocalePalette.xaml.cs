/*
 * Builds a page with one button per culture name given to the constructor, shown in the
 * PaletteItems panel. Each button keeps its culture name in Tag, and clicking it starts a new
 * instance of the running executable with a --locale argument, then shuts the current application
 * down.
 */
#region

using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace LanteLor.Pages
{
	/// <summary>
	///     Interaction logic for LocalePalette.xaml
	/// </summary>
	public partial class LocalePalette : Page
	{
		private readonly Thickness _buttonMargin;

		public LocalePalette(params string[] cultureNames) : base()
		{
			InitializeComponent();

			this._buttonMargin = new Thickness(4);

			foreach (string cultureName in cultureNames)
			{
				// Check to see if the cultureName is valid.
				CultureInfo.GetCultureInfo(cultureName);

				// An unknown culture name makes GetCultureInfo throw, so the constructor fails
				// before that button is added.
				Button button = new Button
								{
									Content = cultureName,
									Tag = cultureName,
									Margin = this._buttonMargin
								};

				button.Click += this.SwitchLocales;

				this.PaletteItems.Children.Add(button);
			}
		}

		private void SwitchLocales(object sender, RoutedEventArgs e)
		{
			// The cast relies on the constructor having stored the culture name as a string in
			// Tag.
			string cultureName = (string) ((Button) sender).Tag;

			ProcessStartInfo processStartInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "--locale=\"" + cultureName + "\"");

			Process.Start(processStartInfo);
			// Shutdown follows the start, so the relaunched process takes over from this one.
			Application.Current.Shutdown();
		}
	}
}
