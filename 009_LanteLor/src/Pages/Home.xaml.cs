/*
 * Code-behind for the Home page, which only loads its markup.
 */
using System.Windows.Controls;

namespace LanteLor.Pages
{
	public partial class Home : Page
	{
		public Home()
		{
			InitializeComponent();
		}
	}
}
