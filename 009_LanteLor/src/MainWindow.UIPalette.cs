using Redux;

namespace LanteLor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ObmeLia.Logging;
    using ObmeLia.Utilities.Services;
    using LanteLor.Components;
    using LanteLor.Pages;
    using LanteLor.State;
    using ObmeLia.DesktopAuthenticator.Enums;
    using LanteLor.Pages.DesktopAuthenticator;
    using LanteLor.Pages.DesktopAuthenticator.Enums;
    using LanteLor.Pages.Preferences;
    using LanteLor.State.Actions;
    using ObmeLia.Configuration.Constants.DesktopAuthenticator;
    using ObmeLia.DesktopAuthenticator.Models;
    using ObmeLia.Health;
    using ObmeLia.Remediation.RemediationEntities;
    using ObmeLia.Utilities;
    using ObmeLia.Utilities.Services;
    using ObmeLia.Utilities;

    /// <summary>
    /// The developers' page palette and its fake data; nothing opens it (the menu's UIPalette case
    /// does nothing). Left out of the build with Pages/UIPalette.xaml.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Builds the palette. Each WithSection adds a header and its (label, page factory) pairs.
        /// The factories are lambdas, so any fake state they dispatch is written when the factory
        /// is called, not when the palette is built.
        /// </summary>
        private void OpenUIPalette()
        {
            var uiPaletteNavigationModel = new UIPalette(page =>
            {
                // Palette choices navigate through the same StateUpdater as the rest of the
                // window.
                StateUpdater.SetNavigation(page);
            }).WithSection(Apps.Client.GetDesktopAuthenticatorHeader()
                , (Apps.Client.GetDesktopAuthenticatorOkNoError(), () =>
                    {
                        // Dispatched before the page is constructed, so the store already holds
                        // the fake enrollment when ConfirmAccount receives it.
                        app.Store.Dispatch(GetFakeEnrollAuthenticatorAction());

                        return new ConfirmAccount(app.Store, StateUpdater, app.ActionCreator);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedErrorWithLinkButton(), () =>
                {
                    app.Store.Dispatch(GetFakeEnrollAuthenticatorAction());

                    return new AccountLinked(app.Store, StateUpdater, app.ActionCreator);
                }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedNationalErrorWithLinkButton(), () =>
                    {
                        // MfaRequest is fed by an initialize-MFA action built from the same fake
                        // enrollment, here without biometrics.
                        app.Store.Dispatch(GetFakeInitializeMfaStateAction());

                        return new MfaRequest(app.Store, StateUpdater, app.ActionCreator);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithLinkButton(), () =>
                    {
                        // Same request with useBiometrics set, so the biometric variant of
                        // MfaRequest can be viewed.
                        app.Store.Dispatch(GetFakeInitializeMfaStateAction(true));

                        return new MfaRequest(app.Store, StateUpdater, app.ActionCreator);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithStayHere(), () =>
                    {
                        // The two confirmation entries differ only in the response passed: Accept
                        // here, Deny below. They dispatch nothing, so they show whatever MFA state
                        // the store already holds.
                        return new MfaConfirmation(app.Store, app.ActionCreator, StateUpdater, MfaResponse.Accept);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithClose(), () =>
                    {
                        return new MfaConfirmation(app.Store, app.ActionCreator, StateUpdater, MfaResponse.Deny);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorRaisedUnknownErrorWithDiagnostics(), () =>
                    {
                        // Goes through HandleErrorAction like a real failure, with a generic
                        // message as the exception text.
                        return GetFakeAuthenticationErrorPage(new Exception(Apps.Client.GetSomethingWentWrong()));
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorCountdownFinished(), () =>
                    {
                        return new ConfirmWindowsHello(app.Store, StateUpdater, app.ActionCreator, ConfirmWindowsHelloMode.Enrollment, app.DesktopAuthenticatorService);
                    }
                )
                , (Apps.Client.GetDesktopAuthenticatorWindowsHelloThroughHealth(), () =>
                    {
                        return new EnableWindowsHello(app.Store, StateUpdater, app.ActionCreator, RemediationSource.DeviceHealth, app.DesktopAuthenticatorService);
                    }
                )
            ).WithSection(Apps.Client.GetCalriLiaV2Header()
                , (Apps.Client.GetCalriLiaOldApp(), () =>
                    {
                        var store = app.Store;
                        // The old-app and MDM old-app entries differ only in the body string
                        // passed.
                        return new CalriLiaAlert(store, ActionCreator, registryService, StateUpdater, processService, Apps.Client.GetCalriLiaOldAppValnovanInformationModalBody(), Apps.Client.GetCalriLiaOldAppValnovanInformationModalBody());
                    }
                )
                , (Apps.Client.GetCalriLiaMDMOldApp(), () =>
                    {
                        var store = app.Store;
                        return new CalriLiaAlert(store, ActionCreator, registryService, StateUpdater, processService, Apps.Client.GetCalriLiaMdmOldAppValnovanInformationModalBody(), Apps.Client.GetCalriLiaMdmOldAppValnovanInformationModalBody());
                    }
                )
                , (Apps.Client.GetCalriLiaGeneralFallback(), () =>
                    {
                        return new CalriLiaAlert(app.Store, ActionCreator, registryService, StateUpdater, processService);
                    }
                )
            ).WithSection(Apps.Client.GetActionRequired()
                ,
                (Apps.Client.GetActionRequiredRemediationV2Criteria(), () =>
                    {
                        // Both criteria entries use the same five failing entities. They differ in
                        // the helpdesk text and in RequiredVersion, which is empty here and set in
                        // the MDM entry.
                        var entities = new List<RemediationEntity>();
                        entities.Add(RemediationEntity.Device);
                        entities.Add(RemediationEntity.Browser);
                        entities.Add(RemediationEntity.Plugin);
                        entities.Add(RemediationEntity.Flash);
                        entities.Add(RemediationEntity.OSUpdate);

                        var helpdeskText = Apps.Client.GetActionRequiredRemediationV2HelpdeskMessage();

                        (app.Store.GetState()).RemediationState.Failures = entities;
                        (app.Store.GetState()).RemediationState.HelpdeskText = helpdeskText;
                        (app.Store.GetState()).RemediationState.RequiredVersion = string.Empty;

                        // Built after the remediation fields are written. Those fields go straight
                        // onto the current state object rather than through Dispatch, so no
                        // reducer sees them.
                        return new ActionRequired(app.Store, ActionCreator, StateUpdater);
                    }
                )
                ,
                (Apps.Client.GetActionRequiredRemediationV2MdmCriteria(), () =>
                    {
                        var entities = new List<RemediationEntity>();
                        entities.Add(RemediationEntity.Device);
                        entities.Add(RemediationEntity.Browser);
                        entities.Add(RemediationEntity.Plugin);
                        entities.Add(RemediationEntity.Flash);
                        entities.Add(RemediationEntity.OSUpdate);

                        var helpdeskText = Apps.Client.GetActionRequiredRemediationV2MdmHelpdeskMessage();

                        (app.Store.GetState()).RemediationState.Failures = entities;
                        (app.Store.GetState()).RemediationState.HelpdeskText = helpdeskText;
                        (app.Store.GetState()).RemediationState.RequiredVersion = Apps.Client.GetActionRequiredElveMexMdmVersionRequired();

                        return new ActionRequired(app.Store, ActionCreator, StateUpdater);
                    }
                )
            ).WithSection(Apps.Client.GetUIDevTools()
                , (Apps.Client.GetUIDevToolsTestHealthCheckSucceedsUI(), () =>
                    {
                        // true yields the passing sample data; the next entry passes false for the
                        // failing set.
                        var mockHealthData = UIPaletteUtilities.GetTestHealthCheckData(true);

                        var testHealthCheckData =
                            new HealthCheckData(
                                Apps.Client.GetUIDevToolsTestHealthCheckData(), null,
                                Apps.Client.GetUIDevToolsTestDesktopVersion(),
                                Apps.Client.GetUIDevToolsTestWindowsVersion(), 
                                Apps.Client.GetUIDevToolsTestWindowsBuildName(),
                                mockHealthData);

                        // This is the same action PerformHealthCheck dispatches when a real check
                        // finishes, so the health page renders the sample as a completed result.
                        app.Store.Dispatch(new HealthCheckAction(testHealthCheckData));
                        return GetHealthCheckPage();
                    }
                )
                , (Apps.Client.GetUIDevToolsTestHealthCheckFailsUI(), () =>
                    {
                        var mockHealthData = UIPaletteUtilities.GetTestHealthCheckData(false);

                        var testHealthCheckData =
                            new HealthCheckData(
                                Apps.Client.GetUIDevToolsTestHealthCheckData(), null,
                                Apps.Client.GetUIDevToolsTestDesktopVersion(),
                                Apps.Client.GetUIDevToolsTestWindowsVersion(), 
                                Apps.Client.GetUIDevToolsTestWindowsBuildName(),
                                mockHealthData);

                        app.Store.Dispatch(new HealthCheckAction(testHealthCheckData));
                        return GetHealthCheckPage();
                    }
                )
            ).WithSection(Apps.Client.GetErrorReportingHeader()
                , (Apps.Client.GetOptOutView(), GetErrorReportingOptOutPage)
            ).WithSection(Apps.Client.GetNavigation()
                , (Apps.Client.GetHome(), GetHealthCheckPage)
                , (Apps.Client.GetCalriLiaHomeUI(), () => new CalriLiaHome(app.Store, app.CalriLiaService, StateUpdater))
                , (Apps.Client.GetCalriLiaRegisterUI(), () => new CalriLiaRegister(app.Store, app.CalriLiaService,StateUpdater))
                , (Apps.Client.GetPreferences(), GetPreferencesPage)
                , (Apps.Client.GetStartHealthCheckUIDev(), DisplayErrorBanner)
            );

            // The palette is shown in the flyout rather than as a main page.
            FlyoutNavigate(uiPaletteNavigationModel);
        }

        /// <summary>
        /// Displays an error banner
        /// </summary>
        private HealthCheck DisplayErrorBanner()
        {
            // Each call adds one more banner item, so choosing the entry repeatedly stacks
            // banners. It then returns to the health check page.
            var errorItem = new CommunicationErrorBannerItem();
            app.Store.Dispatch(new ErrorBannerAddItemAction(errorItem));
            return GetHealthCheckPage();
        }


        /// <summary>
        /// Generate a fake exception error page
        /// </summary>
        /// <param name="exception">Exception to raise to user</param>
        private Page GetFakeAuthenticationErrorPage(Exception exception)
        {
            // The error is put in state before AuthenticatorError is built. GetHealthCheckPage is
            // passed as a method group, not called, so a health page is built only if the error
            // page invokes it.
            app.Store.Dispatch(new HandleErrorAction(exception));

            return new AuthenticatorError(app.Store, StateUpdater, app.ActionCreator, GetHealthCheckPage);
        }

        /// <summary>
        /// Generate a fake automated enrollment
        /// </summary>
        /// <returns>Enroll device action</returns>
        private EnrollAuthenticatorAction GetFakeEnrollAuthenticatorAction()
        {
            var enrollmentData = GetFakeEnrollmentData();
            var enrollAction = new EnrollAuthenticatorAction(enrollmentData);
            return enrollAction;
        }

        /// <summary>
        /// Generate a fake initialize state action for mfa
        /// </summary>
        /// <returns>Initialize mfa state action</returns>
        private InitializeMfaStateAction GetFakeInitializeMfaStateAction(bool useBiometrics = false)
        {
            // The MFA request reuses the fake enrollment's transaction, trace group, keys and URL
            // so the two agree. The authenticator key is both the only entry in the key list and
            // the key given to AuthenticatorMfaData. useBiometrics is set on both the command and
            // the wrapper.
            var enrollment = GetFakeEnrollmentData();
            var mfaRequest = new AuthenticatorMfaData(new ObmeLia.Command.MfaRequestCommand(
                enrollment.TransactionId,
                enrollment.RequestTraceGroup,
                enrollment.AccountKey,
                enrollment.UserKey,
                new List<string> { enrollment.DesktopAuthenticatorKey },
                enrollment.AccountName,
                enrollment.EnrollmentUrl,
                new ObmeLia.Command.MfaRequestCommand.MfaRequestInfo(Apps.Client.GetMfaInformationValnovanCallerWindowsDevice(), string.Empty, string.Empty),
                new ObmeLia.Command.MfaRequestCommand.MfaRequestIntegrationInfo(Apps.Client.GetMfaInformationIntegrationWindowsDevice(), null, null),
                useBiometrics,
                false), enrollment.DesktopAuthenticatorKey, useBiometrics, false);

            var initializeMfaAction = new InitializeMfaStateAction(mfaRequest);
            return initializeMfaAction;
        }

        private AuthenticatorEnrollmentData GetFakeEnrollmentData()
        {
            // new Uri throws UriFormatException if the mock string is not an absolute URI.
            var activationUri = new Uri(Apps.Client.GetMockDataMfaRequestUri());
            // Guid.NewGuid gives every fake enrollment its own trace group, so two palette
            // openings never share one.
            var enrollmentData =
                new AuthenticatorEnrollmentData(
                    Apps.Client.GetMockDataTransactionId(),
                    Guid.NewGuid(),
                    Apps.Client.GetMockDataAccountKey(),
                    Apps.Client.GetMockDataUserKey(),
                    Apps.Client.GetMockDataDaKey(),
                    activationUri,
                    null,
                    Apps.Client.GetMockDataAppKey(),
                    false,
                    false,
                    null);
            return enrollmentData;
        }
    }
}
