/*
 * Shows a device's health-check results from a Redux store and lets the user start fixing failed
 * checks. On load the page asks the store to run a health check and renders the current state. It
 * then subscribes so that it re-renders only when the device name or health state changes, and
 * clears the remediation state. Rendering shows either a loading text or a list of items, each
 * marked Ok or Critical, with registry settings deciding which items appear. The subscription made
 * on load is disposed on unload.
 */
using LanteLor.Apps;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.Resources;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Remediation;
using static ObmeLia.Remediation.RemediationEntities;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Redux;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for HealthCheck.xaml
    /// </summary>
    public partial class HealthCheck: Page
    {
        private static readonly ILog logger = LogManager.GetLogger<HealthCheck>();

        /// <summary>
        /// DeviceName is a dependency property so that XAML bindings refresh whenever HandleState
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register(nameof(DeviceName), typeof(string), typeof(HealthCheck), new PropertyMetadata(null));

        private IActionCreator _actionCreator;
        public IActionCreator ActionCreator
        {
            get { return _actionCreator; }
            private set
            {
                _actionCreator = value;
            }
        }

        /// <summary>
        /// Created in Page_Loaded only when the store is non-null, and disposed in Page_Unloaded.
        /// </summary>
        private IDisposable healthStateSubscription;
        private IRegistryService RegistryService;
        private ObservableCollection<HealthCheckItemModel> _healthItem;
        /// <summary>
        /// UpdateHealthCheck clears and refills this one collection instance, so the list control
        /// bound to it sees each change.
        /// </summary>
        public ObservableCollection<HealthCheckItemModel> HealthItems
        {
            get { return _healthItem; }
            private set { _healthItem = value; }
        }

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            private set { SetValue(DeviceNameProperty, value); }
        }

        private IStore<AppState> store;
        private readonly INavigationService windowNavigationService;

        public HealthCheck(IStore<AppState> store, IActionCreator actionCreator, IRegistryService registryService, INavigationService windowNavigationService, IProcessService processService)
        {
            this.store = store;
            HealthItems = new ObservableCollection<HealthCheckItemModel>();
            ActionCreator = actionCreator;
            RegistryService = registryService;
            this.windowNavigationService = windowNavigationService;

            InitializeComponent();
            // Set after InitializeComponent, because the errorBanner element exists only once the
            // XAML is loaded.
            errorBanner.Content = new ErrorBanner(store, processService);
        }

        #region Callbacks
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Ends the store subscription, so an unloaded page stops reacting to state changes.
            healthStateSubscription.Dispose();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Debug($"Store cannot null");
            if (store != null)
            {
                // The check is requested first, and then the current state is rendered at once
                // rather than waiting for the next change.
                store.Dispatch(ActionCreator.PerformHealthCheck(true));
                HandleState(store.GetState());
                // The anonymous key is compared by value, so an update that changes neither
                // DeviceName nor HealthState does not re-render the list.
                healthStateSubscription = store
                    .DistinctUntilChanged(state => new { state.DeviceName, state.HealthState })
                    .Subscribe(state =>
                    {
                        HandleState(state);
                    });
                store.Dispatch(new ClearRemediationStateAction());
            }
        }

        private void HealthCheckItem_Click(object sender, RoutedEventArgs e)
        {
            HealthCheckItemModel healthCheckItem = (sender as HealthCheckItem).DataContext as HealthCheckItemModel;
            // An Ok item has nothing to remediate, so the click is ignored.
            if (healthCheckItem.HealthStatus == HealthStatus.Ok)
            {
                return;
            }
            // An item with external remediation runs its own callback, while every other failed
            // item opens the in-app instructions page for its entity.
            if (healthCheckItem.ExternalRemediation)
            {
                healthCheckItem.ExternalRemediationCallback();
            }
            else
            {
                windowNavigationService.SetNavigation(new RemediationInstructions(store, windowNavigationService, healthCheckItem.RemediationEntity));
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read-only localized text for the page's description.
        /// </summary>
        public string HealthCheckDescriptionText
        {
            get
            {
                return LocalizationResources.HealthCheck_DescriptionStatement_ElveMex;
            }
        }
        #endregion

        #region RenderingLogic
        /// <summary>
        /// Updates the device name first, then re-renders the health section from the same state
        /// snapshot.
        /// </summary>
        private void HandleState(AppState appState)
        {
            DeviceName = appState.DeviceName;
            HandleHealthState(appState.HealthState);
        }

        private void HandleHealthState(HealthState healthState)
        {
            // The loading view takes precedence, so any earlier results stay hidden while a check
            // is running.
            if (healthState.PerformingHealthCheck)
            {
                logger.Debug($"Health check loading state");
                HealthCheckLoading();
                return;
            }
            else if (healthState.HealthCheckData?.IsOperatingSystemUpToDate != null)
            {
                logger.Debug($"Health check");
                UpdateHealthCheck(healthState.HealthCheckData);
                return;
            }
        }

        private void HealthCheckLoading()
        {
            updateItemsControl.Visibility = Visibility.Collapsed;
            healthCheckGoodText.Visibility = Visibility.Collapsed;
            loadingText.Visibility = Visibility.Visible;
        }

        private void UpdateHealthCheck(IHealthCheckData data)
        {
            // The list is rebuilt from scratch on each render, so items never pile up.
            HealthItems.Clear();
            var resources = store.GetState().HealthStatusResources;
            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Updates, RegistryService))
            {
                // A nullable result counts as Ok only when it is true, so a null result shows as
                // Critical.
                HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Updates, resources, data.IsOperatingSystemUpToDate == true ? HealthStatus.Ok : HealthStatus.Critical));
            }
            // Password needs both visibility in the registry and the password check not being
            // disabled.
            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Password, RegistryService) && !RegistryUtilities.IsPasswordCheckDisabled(RegistryService))
            {
                HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Password, resources, data.IsPasswordSet == true ? HealthStatus.Ok : HealthStatus.Critical));
            }
            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Encryption, RegistryService))
            {
                // An unsupported device gets a separate EncryptionUnsupported item, which is
                // always Critical.
                if (data.IsEncryptionSupported)
                {
                    HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Encryption, resources, data.IsEncryptionEnabled ? HealthStatus.Ok : HealthStatus.Critical));
                }
                else
                {
                    HealthItems.Add(new HealthCheckItemModel(RemediationEntity.EncryptionUnsupported, resources, HealthStatus.Critical));
                }
            }
            if (RegistryUtilities.IsHealthEntityVisible(RemediationEntity.Firewall, RegistryService))
            {
                HealthItems.Add(new HealthCheckItemModel(RemediationEntity.Firewall, resources, data.IsFirewallEnabled ? HealthStatus.Ok : HealthStatus.Critical));
            }

            loadingText.Visibility = Visibility.Collapsed;
            // The good-health text appears only when the registry hides every item, not when all
            // shown items are Ok. For example, four Ok items still show the list.
            if (HealthItems.Count == 0 )
            {
                healthCheckGoodText.Visibility = Visibility.Visible;
                updateItemsControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                healthCheckGoodText.Visibility = Visibility.Collapsed;
                updateItemsControl.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
