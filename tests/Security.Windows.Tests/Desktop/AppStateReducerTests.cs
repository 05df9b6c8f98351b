using LanteLor.Models;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Enums;
using ObmeLia.Health;
using static ObmeLia.Remediation.RemediationEntities;

namespace Security.Windows.Tests.Desktop;

// The sub-reducers run here; AppState itself holds the flyout menu, whose item tags are an enum of
// a WPF control, so building one needs the Windows desktop runtime.
public class AppStateReducerTests
{
    [Fact]
    public void HealthCheckRunsUntilItsDataArrives()
    {
        var (data, fake) = Fake<IHealthCheckData>.Create();
        // Merge answers the data itself; every other member, the device name included, answers
        // "desk-42", which DeviceNameReducer must read from the data.
        fake.Answer = (method, args) => method.Name == nameof(IHealthCheckData.Merge) ? data : "desk-42";

        // PerformHealthCheckAction only sets the running flag; HealthCheckAction clears it and
        // stores its data, so the flag spans the wait for data.
        var running = AppStateReducer.HealthStateReducer(new HealthState(), new PerformHealthCheckAction());
        var done = AppStateReducer.HealthStateReducer(running, new HealthCheckAction(data));

        Assert.True(running.PerformingHealthCheck);
        Assert.False(done.PerformingHealthCheck);
        Assert.Same(data, done.HealthCheckData);
        // The empty old name is replaced by the name taken from the action's data.
        Assert.Equal("desk-42", AppStateReducer.DeviceNameReducer("", new HealthCheckAction(data)));
    }

    [Fact]
    public void ActionRequiredFillsRemediationStateUntilCleared()
    {
        var failures = new List<RemediationEntity> { RemediationEntity.Firewall };
        var messages = new Dictionary<RemediationEntity, string> { { RemediationEntity.Firewall, "Turn it on" } };

        // The version argument is not checked here; failures, helpdesk text and messages are
        // carried over as given.
        var state = AppStateReducer.RemediationStateReducer(new RemediationState(), new ActionRequiredAction(failures, "Call IT", "10.0", messages));

        Assert.Equal(failures, state.Failures);
        Assert.Equal("Call IT", state.HelpdeskText);
        Assert.Equal("Turn it on", state.RemediationMessages[RemediationEntity.Firewall]);
        // Clearing resets the helpdesk text to null rather than keeping the last message.
        Assert.Null(AppStateReducer.RemediationStateReducer(state, new ClearRemediationStateAction()).HelpdeskText);
    }

    [Fact]
    public void CloseMarksTheAppForClosingAndRestart()
    {
        var close = new CloseApplicationAction(3);

        // The attempt count of 3 is copied from the action into the state.
        var closeState = AppStateReducer.CloseApplicationReducer(new CloseAppState(), close);

        Assert.True(closeState.CloseApplicationCalled);
        Assert.Equal(3, closeState.NumberOfAttempts);
        // The same close action also moves the application state from Running to Restarting, so
        // two reducers answer one action.
        Assert.Equal(ApplicationState.Restarting, AppStateReducer.ApplicationStateReducer(ApplicationState.Running, close));
    }

    [Fact]
    public void EnrollmentKeepsRequestAndResponseUntilCleared()
    {
        var request = new EnrollmentData { AccountKey = "DIAAAAAAAAAAAAAAAAAA" };
        var response = new AuthenticatorEnrollmentResponseData(Guid.NewGuid(), "trace", "DAAAAAAAAAAAAAAAAAAA",
            "DIAAAAAAAAAAAAAAAAAA", "DUAAAAAAAAAAAAAAAAAA", new Uri("https://dl.svc-vendor.example/continue"), true, null);

        var enrolled = AppStateReducer.EnrollAuthenticatorReducer(new EnrollAuthenticatorState(), new EnrollAuthenticatorAction(request));
        // Each step starts from the previous state, so the response must be added without dropping
        // the request stored by the first step.
        var answered = AppStateReducer.EnrollAuthenticatorReducer(enrolled, new EnrollAuthenticatorResponseAction(response));
        // One clear action drops both request and response.
        var cleared = AppStateReducer.EnrollAuthenticatorReducer(answered, new ClearEnrollmentStateAction());

        Assert.Same(request, answered.EnrollmentData);
        Assert.Same(response, answered.EnrollmentResponseData);
        Assert.Null(cleared.EnrollmentData);
        Assert.Null(cleared.EnrollmentResponseData);
    }

    [Fact]
    public void MfaStateHoldsTheRequestUntilAnswered()
    {
        var mfaData = new AuthenticatorMfaData(Guid.NewGuid(), "trace", "Acme", "DIAAAAAAAAAAAAAAAAAA", "DUAAAAAAAAAAAAAAAAAA",
            "DAAAAAAAAAAAAAAAAAAA", new Uri("https://dl.svc-vendor.example/mfa"), false, false);

        var requested = AppStateReducer.PerformMfaReducer(new PerformMfaState(), new InitializeMfaStateAction(mfaData));

        Assert.Same(mfaData, requested.MfaData);
        // Clearing sets MfaData back to null.
        Assert.Null(AppStateReducer.PerformMfaReducer(requested, new ClearMfaStateAction()).MfaData);
    }

    [Fact]
    public void CommunicationErrorBannerIsAddedByServerDownAndClearedByType()
    {
        // A new CommunicationErrorBannerItem carries the title "Communication error" without being
        // given one.
        var banner = AppStateReducer.ErrorBannerStateReducer(new ErrorBannerState(), new ErrorBannerAddItemAction(new CommunicationErrorBannerItem()));
        Assert.IsType<CommunicationErrorBannerItem>(Assert.Single(banner.ErrorItems));
        Assert.Equal("Communication error", banner.ErrorItems[0].Title);

        // Clearing takes a type, and every item of that type is removed from the list.
        banner = AppStateReducer.ErrorBannerStateReducer(banner, new ErrorBannerClearItemTypeAction(typeof(CommunicationErrorBannerItem)));
        Assert.Empty(banner.ErrorItems);
    }

    [Fact]
    public void AvailabilityAndLastHostAreKeptSeparately()
    {
        var state = AppStateReducer.CommunicationAvailabilityReducer(new CommunicationAvailabilityState(),
            new EndpointHealthServAvailabilityChangeAction(ServerAvailability.ServerUnavailable));
        // The host change touches a separate field, so it must not reset the availability set by
        // the first action.
        state = AppStateReducer.CommunicationAvailabilityReducer(state, new EndpointHealthServHostChangeAction("eh.example"));

        Assert.Equal(ServerAvailability.ServerUnavailable, state.EndpointHealthServAvailability);
        Assert.Equal("eh.example", state.LastEndpointHealthServHost);
    }
}
