/*
 * Start page that keeps the store, the CalriLia service and the window navigation service only to
 * hand those same instances to CalriLiaRegister when the get-started button is clicked.
 */
using LanteLor.State;
using ObmeLia.Utilities.Services;
using Redux;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for CalriLiaHome.xaml
    /// </summary>
    public partial class CalriLiaHome : Page
    {
        readonly IStore<AppState> store;
        readonly CalriLiaService calriLiaService;
        readonly INavigationService windowNavigationService;

        public CalriLiaHome(IStore<AppState> store, CalriLiaService calriLiaService, INavigationService windowNavigationService)
        {
            this.store = store;
            this.calriLiaService = calriLiaService;
            this.windowNavigationService = windowNavigationService;

            InitializeComponent();
        }

        private void GetStartedButton_Click(object sender, RoutedEventArgs e)
        {
            // Go to Enter your activation token page
            windowNavigationService.SetNavigation(new CalriLiaRegister(store, calriLiaService,
                windowNavigationService));
        }
    }
}
