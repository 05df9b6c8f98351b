/*
 * Code-behind for a WPF page that shows remediation instructions for one entity. The constructor
 * reads the store's state once to look up that entity's instructions and any custom message. The
 * back button returns to the previous page, the link text passes the entity to a new Remediator,
 * and the help text opens an overview page for the same entity.
 */
using LanteLor.Models;
using LanteLor.State;
using ObmeLia.Remediation;
using static ObmeLia.Remediation.RemediationEntities;
using System.Windows;
using System.Windows.Controls;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities;

namespace LanteLor.Pages
{
    public partial class RemediationInstructions
    {
        public RemediationEntity RemediationEntity { get; private set; }
        public LanteLor.Models.RemediationInstructions Instructions { get; private set; }
        /// <summary>
        /// Stays null when the state holds no message for this entity.
        /// </summary>
        public string CustomMessage { get; private set; }

        private readonly INavigationService windowNavigationService;

        // Redux store
        private Redux.IStore<AppState> store;

        public RemediationInstructions(Redux.IStore<AppState> store, INavigationService windowNavigationService, RemediationEntity entity)
        {
            this.store = store;
            this.windowNavigationService = windowNavigationService;
            this.RemediationEntity = entity;

            // The state is read only here, and nothing in this class subscribes to the store, so
            // later changes don't reach these properties.
            var state = store.GetState();

            this.Instructions = state.RemediationResources.FindByEntity(this.RemediationEntity);
            if (state.RemediationState?.RemediationMessages?.ContainsKey(this.RemediationEntity) == true)
            {
                // Reached only when the key is present, as the check above requires.
                this.CustomMessage = state.RemediationState?.RemediationMessages?[this.RemediationEntity];
            }
            else
            {
                this.CustomMessage = null;
            }

            // The properties are assigned first, so they already hold their values when the XAML
            // content is created.
            InitializeComponent();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.windowNavigationService.NavigateToPreviousPage(null);
        }

        private void LinkText_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new Remediator and ProcessService.
            var remediator = new Remediator(new ProcessService(null, null, null));
            remediator.RemediateEntity(this.RemediationEntity);
        }

        private void HelpText_Click(object sender, RoutedEventArgs e)
        {
            // Replaces this page with an overview of the same entity, passing on the same store
            // and navigation service.
            this.windowNavigationService.SetNavigation(
                new RemediationOverview(
                    this.store,
                    this.windowNavigationService,
                    this.RemediationEntity
                )
            );
        }
    }
}
