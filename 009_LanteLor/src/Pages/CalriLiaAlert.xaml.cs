/*
 * Shows a localized alert chosen by a route and a message, then sends the user to the HealthCheck
 * page. On load, the capitalized route and the message form the resource keys for the title and
 * description, and the route alone picks a success or error image. The store and services are kept
 * only to pass the same instances on to HealthCheck.
 */
using LanteLor.State;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObmeLia;
using ObmeLia.Utilities.Services;
using LanteLor.Resources;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for CalriLiaAlert.xaml
    /// </summary>
    public partial class CalriLiaAlert : Page
    {
        readonly Redux.IStore<AppState> Store;
        readonly IActionCreator ActionCreator;
        readonly IRegistryService RegistryService;
        readonly INavigationService WindowNavigationService;
        readonly IProcessService ProcessService;

        /// <summary>
        /// The route sets both the key prefix and the image; the message is the last key part
        /// before the _Title or _Description suffix.
        /// </summary>
        private readonly string route, message;

        public CalriLiaAlert(Redux.IStore<AppState> store, IActionCreator actionCreator,
            IRegistryService registryService, INavigationService windowNavigationService,
            IProcessService processService, string route, string message)
        {
            Store = store;
            ActionCreator = actionCreator;
            RegistryService = registryService;
            WindowNavigationService = windowNavigationService;
            ProcessService = processService;
            this.route = route;
            this.message = message;

            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The route must be non-empty, since its first character is read; a route of
            // "enrollment" with message "Failed" gives CalriLia_Alert_Enrollment_Failed.
            var pageName = char.ToUpper(route[0]) + route.Substring(1);
            var resourceName = $"CalriLia_Alert_{pageName}_{message}";

            // ResourceManager.GetString returns null when no entry matches, so a missing key
            // leaves the text blank.
            alertTitle.Text = LocalizationResources.ResourceManager.GetString($"{resourceName}_Title");
            alertDescription.Text = LocalizationResources.ResourceManager.GetString($"{resourceName}_Description");
            alertImage.Source = Resources[GetAlertImage()] as ImageSource;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Go to Check Your Devices page
            WindowNavigationService.SetNavigation(new HealthCheck(Store, ActionCreator,
                RegistryService, WindowNavigationService, ProcessService));
        }

        private string GetAlertImage()
        {
            string image = null;
            switch (route)
            {
                // Enrollment Success / Activate Valnovan Connect Success
                case Routes.ENROLLMENT:
                    image = "Success";
                    break;

                default:
                    image = "Error";
                    break;
            }

            // The braces stay in the key, so the page resources must hold entries named
            // "{Success}" and "{Error}"; otherwise the as-cast gives a null image.
            return '{' + image + '}';
        }
    }
}
