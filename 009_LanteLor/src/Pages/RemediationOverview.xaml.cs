/*
 * Shows the overview image and instructions for one remediation entity, taken from the app's Redux
 * store. The constructor settles which entity to show, falling back to EncryptionUnsupported when
 * health data says encryption is unsupported. For Updates it also reads the current Windows
 * version and the required version. While the page is loaded, a store subscription refreshes
 * Instructions whenever the remediation resources change, and unloading disposes it. The
 * navigation service either returns to the previous page or opens the detailed
 * RemediationInstructions page for the same entity.
 */
using ObmeLia;
using ObmeLia.Logging;
using ObmeLia.Remediation;
using static ObmeLia.Remediation.RemediationEntities;
using Redux;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLia.Utilities;
using System.Reactive.Linq;
using ObmeLia.Utilities.Services;
using LanteLor.State;
using LanteLor.Models;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for RemediationOverview.xaml
    /// </summary>
    public partial class RemediationOverview : Page
    {
        private static readonly ILog logger = LogManager.GetLogger<RemediationOverview>();
        
        /// <summary>
        /// Holds a resource key derived from the resolved entity, so the XAML can look the image up
        /// in a ResourceDictionary.
        /// </summary>
        public static readonly DependencyProperty ImageKeyProperty = DependencyProperty.Register("ImageKey", typeof(string), typeof(RemediationOverview));
        /// <summary>
        /// Specifies image key to locate in ResourceDictionary
        /// </summary>
        public string ImageKey
        {
            get { return (string)GetValue(ImageKeyProperty); }
            set { SetValue(ImageKeyProperty, value); }
        }

        /// <summary>
        /// A dependency property, so bindings pick up each replacement made by the store
        /// subscription.
        /// </summary>
        public static readonly DependencyProperty InstructionsProperty = DependencyProperty.Register("Instructions", typeof(Models.RemediationInstructions), typeof(RemediationOverview));
        /// <summary>
        /// Remediation instruction object in control of text and images
        /// </summary>
        public Models.RemediationInstructions Instructions
        {
            get { return (Models.RemediationInstructions)GetValue(InstructionsProperty); }
            set { SetValue(InstructionsProperty, value); }
        }


        public RemediationEntity RemediationEntity { get; private set; }
        /// <summary>
        /// Set only for Updates and left null for every other entity.
        /// </summary>
        public string VersionString { get; private set; }
        /// <summary>
        /// Set only for Updates, and null when RemediationState itself is null.
        /// </summary>
        public string RequiredVersion { get; private set; }

        private Redux.IStore<LanteLor.State.AppState> store;
        private IDisposable storeSubscription;

        private readonly INavigationService windowNavigationService;

        public RemediationOverview(IStore<AppState> store, INavigationService windowNavigationService, RemediationEntity entity)
        {
            this.store = store;
            this.windowNavigationService = windowNavigationService;

            RemediationEntity = entity;
            var appState = store.GetState();

            // Starts as true so that only the Encryption case can trigger the unsupported fallback
            // below.
            var isEncryptionSupported = true;

            switch (RemediationEntity)
            {
                case RemediationEntity.Encryption:
                    {
                        isEncryptionSupported = appState.HealthState.HealthCheckData.IsEncryptionSupported;
                        break;
                    }
                case RemediationEntity.Updates:
                    {
                        // Builds the system and registry services needed only to read the
                        // installed Windows version.
                        var systemService = new SystemService(
                            new MarshalWrapper(),
                            new Win32Wrapper(),
                            new WmiService(),
                            new ProcessService(),
                            new UserConsentVerifierWrapper(),
                            false);

                        var registryService = new RegistryService();

                        VersionString = RegistryUtilities.GetWindowsVersion(
                            systemService,
                            registryService).HumanReadable();

                        RequiredVersion = appState.RemediationState?.RequiredVersion;

                        break;
                    }
                default:
                    {
                        VersionString = null;
                        break;
                    }
            }
            // Swaps the entity before the image, instructions and later navigation use it, so an
            // unsupported device gets its own content.
            if(!isEncryptionSupported)
            {
                logger
                    .Debug($"{nameof(RemediationOverview)}: Encryption is not supported;");

                RemediationEntity = RemediationEntity.EncryptionUnsupported;
            }
            ImageKey = RemediationEntities.ResourceKeyForEntity(RemediationEntity);
            Instructions = appState.RemediationResources.FindByEntity(RemediationEntity);
            // Both properties are assigned before the XAML is built, so its bindings find values
            // on first load.
            InitializeComponent();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            windowNavigationService.NavigateToPreviousPage();
        }

        private void NavText_Click(object sender, RoutedEventArgs e)
        {
            // Passes the resolved entity, which may be EncryptionUnsupported rather than the one
            // given to the constructor.
            windowNavigationService.SetNavigation(new RemediationInstructions(store, windowNavigationService, RemediationEntity));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded makes a new subscription; DistinctUntilChanged re-runs FindByEntity only
            // when RemediationResources actually changes.
            storeSubscription = store
                .DistinctUntilChanged(state => state.RemediationResources)
                .Select(state => state.RemediationResources)
                .Subscribe(state => Instructions = state.FindByEntity(RemediationEntity));
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ends updates while the page is off screen; a later Loaded subscribes again.
            storeSubscription.Dispose();
        }
    }
}
