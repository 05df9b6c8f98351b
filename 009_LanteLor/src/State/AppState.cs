/*
 * Gathers the app's state slices, three identity strings and a lifecycle value into one mutable
 * object, and its constructor builds the starting snapshot that later code reads and replaces.
 */
using LanteLor.Models;
using ObmeLia.Enums;
using ObmeLia.Web;

namespace LanteLor.State
{
    /// <summary>
    /// Root state object holding every slice of the app's state; a new instance has every reference
    /// slice created except ErrorState and CalriLiaStatus.
    /// </summary>
    public class AppState
    {
        /// <summary>
        /// Every property has a public setter, so any slice can be swapped for a new object, and
        /// code still holding the old reference will not see the swap.
        /// </summary>
        public HealthState HealthState { get; set; }
        public RemediationState RemediationState { get; set; }
        public MenuState MenuState { get; set;}
        public RemediationResources RemediationResources { get; set; }
        public CloseAppState CloseAppState { get; set; }
        public HealthStatusResources HealthStatusResources { get; set; }
        /// <summary>
        /// Stays null from construction until something assigns it, so readers must check for null
        /// first.
        /// </summary>
        public CalriLiaStatus CalriLiaStatus { get; set; }
        public EnrollAuthenticatorState EnrollAuthenticatorState { get; set; }
        public PerformMfaState PerformMfaState { get; set; }
        /// <summary>
        /// The constructor never assigns this, so it keeps the default null, just as CalriLiaStatus
        /// does.
        /// </summary>
        public ErrorState ErrorState { get; set; }
        public ContinuousHealthState ContinuousHealthState { get; set; }
        public PersistentHealthState PersistentHealthState { get; set; }
        public CommunicationAvailabilityState CommunicationAvailabilityState { get; set; }
        public ErrorBannerState ErrorBannerState { get; set; }
        public AvailableUpdateState AvailableUpdateState { get; set; }
        /// <summary>
        /// These three strings start as empty rather than null, so they can be shown or
        /// concatenated before real values arrive.
        /// </summary>
        public string DeviceName { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        public ApplicationState ApplicationState { get; set; }

        public AppState()
        {
            HealthState = new HealthState();
            RemediationState = new RemediationState();
            MenuState = new MenuState();
            RemediationResources = new RemediationResources();
            HealthStatusResources = new HealthStatusResources();
            DeviceName = "";
            ApplicationName = "";
            ApplicationVersion = "";
            // Starts at Initializing, so code checking this value sees that state until something
            // changes it.
            ApplicationState = ApplicationState.Initializing;
            CloseAppState = new CloseAppState();
            CalriLiaStatus = null;
            EnrollAuthenticatorState = new EnrollAuthenticatorState();
            PerformMfaState = new PerformMfaState();
            ContinuousHealthState = new ContinuousHealthState();
            PersistentHealthState = new PersistentHealthState();
            CommunicationAvailabilityState = new CommunicationAvailabilityState();
            ErrorBannerState = new ErrorBannerState();
            AvailableUpdateState = new AvailableUpdateState();
        }
    }
}
