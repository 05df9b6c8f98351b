/*
 * Shows the remediation failures held in the store as a list of health check items, and opens
 * instructions for one when it is clicked. The constructor reads the store's state once, copies
 * the failures and helpdesk text into properties, and wraps each failure in a
 * HealthCheckItemModel. If the state has no health check data yet, it dispatches an action to run
 * a health check. Clicking an item whose status is not Ok passes its remediation entity to a new
 * RemediationInstructions page through the navigation service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.State;
using ObmeLia.Enums;
using ObmeLia.Health;
using static ObmeLia.Remediation.RemediationEntities;
using Redux;

namespace LanteLor.Pages
{
    /// <summary>
    /// Interaction logic for ActionRequired.xaml
    /// </summary>
    public partial class ActionRequired : Page
    {
        private IList<RemediationEntity> failures;

        public IList<RemediationEntity> Failures
        {
            get { return failures; }
            internal set
            {
                failures = value;
            }
        }

        private string helpdeskText;

        public string HelpdeskText
        {
            get { return helpdeskText; }
            internal set
            {
                helpdeskText = value;
            }
        }

        private ObservableCollection<HealthCheckItemModel> healthItems;

        public ObservableCollection<HealthCheckItemModel> HealthItems
        {
            get { return healthItems; }
            private set
            {
                healthItems = value;
            }
        }

        private IStore<AppState> store;
        private IActionCreator actionCreator;
        private readonly INavigationService windowNavigationService;

        public ActionRequired(IStore<AppState> store, IActionCreator actionCreator, INavigationService windowNavigationService)
        {
            this.store = store;
            this.actionCreator = actionCreator;
            this.windowNavigationService = windowNavigationService;

            // The state is read only here, so later store changes do not refresh this page.
            var state = store.GetState();
            this.Failures = state.RemediationState.Failures;
            this.HelpdeskText = state.RemediationState.HelpdeskText;
            // Each failure is given Critical status; a null Failures list would make Select throw.
            this.HealthItems = new ObservableCollection<HealthCheckItemModel>(this.Failures.Select(entity => new HealthCheckItemModel(entity, state.HealthStatusResources, HealthStatus.Critical)));
            IHealthCheckData healthCheckData = state.HealthState?.HealthCheckData;
            if (healthCheckData == null) store.Dispatch(actionCreator.PerformHealthCheck());
            // The properties raise no change notice, so they are set before the XAML bindings
            // load.
            InitializeComponent();
        }

        private void HealthCheckItem_Click(object sender, RoutedEventArgs e)
        {
            HealthCheckItemModel model = (sender as HealthCheckItem)?.DataContext as HealthCheckItemModel;
            // Clicking an item with Ok status does nothing.
            if (model.HealthStatus != HealthStatus.Ok)
            {
                RemediationEntity entity = model.RemediationEntity;
                this.windowNavigationService.SetNavigation(new RemediationInstructions(store, this.windowNavigationService, entity));
            }
        }
    }
}
