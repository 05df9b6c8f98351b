/*
 * Shows the desktop authenticator's error page, choosing a title, body and button labels based on
 * the exception held in the app state's error state. The strategies are built once in the
 * constructor. On load, the first strategy whose predicate matches the exception is used, or else
 * a catch-all default. A button click runs the chosen strategy's action, then either the supplied
 * completion callback or a navigation back to the previous page with minimizing. Failures in
 * either step are logged and reported, and a failing callback still falls back to that navigation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using LanteLor.Attributes;
using LanteLor.Resources;
using LanteLor.State;
using ObmeLia.Exceptions;
using ObmeLia.Logging;

namespace LanteLor.Pages.DesktopAuthenticator
{
    [ExcludeFromPageNavHistory]
    public partial class AuthenticatorError : AuthenticatorPage
    {
        private static readonly ILog _logger = LogManager.GetLogger<AuthenticatorError>();
        
        private readonly Redux.IStore<AppState> _appStateStore;
        private readonly INavigationService _navigationService;
        private readonly Func<System.Windows.Controls.Page> _getDefaultPage;

        /// <summary>
        /// Checked in list order, so the first matching predicate wins; a narrower exception type
        /// must come before any broader one.
        /// </summary>
        private List<ErrorStrategy> _errorStrategies;
        private ErrorStrategy _defaultErrorStrategy;

        private Action _primaryButtonClick;
        private Action _secondaryButtonClick;
        
        /// <summary>
        /// Optional. When null, HandleButtonClick navigates back on its own instead of delegating.
        /// </summary>
        private Action _onErrorHandled;

        public AuthenticatorError(
            Redux.IStore<AppState> appStateStore,
            INavigationService navigationService,
            IActionCreator actionCreator,
            Func<System.Windows.Controls.Page> getDefaultPage,
            Action onErrorHandled) :
            base(_logger, appStateStore, navigationService, actionCreator)
        {
            this.InitializeComponent();

            _appStateStore = appStateStore;
            _navigationService = navigationService;
            _getDefaultPage = getDefaultPage;
            _onErrorHandled = onErrorHandled;
            
            // Must run here so both the list and the default exist before Page_Loaded reads them.
            ConstructErrorStrategies();
        }

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        private void ConstructErrorStrategies()
        {
            _errorStrategies = new List<ErrorStrategy>
            {
                new ErrorStrategy(
                    ex => ex is SigningKeyUnavailableException,
                    LocalizationResources.DesktopAuthenticator_ErrorPage_SigningKeyUnavailable_Title,
                    LocalizationResources.DesktopAuthenticator_ErrorPage_SigningKeyUnavailable_Body),
                new ErrorStrategy(
                    ex => ex is WindowsHelloUnsupportedException,
                    LocalizationResources.DesktopAuthenticator_ErrorPage_WindowsHelloUnsupported_Title,
                    LocalizationResources.DesktopAuthenticator_ErrorPage_WindowsHelloUnsupported_Body)
            };

            // Kept outside the list because its always-true predicate would shadow any strategy
            // placed after it.
            _defaultErrorStrategy = new ErrorStrategy(
                ex => true,
                LocalizationResources.DesktopAuthenticator_ErrorPage_Title,
                LocalizationResources.DesktopAuthenticator_ErrorPage_Body);
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var exception = _appStateStore.GetState().ErrorState.Exception;
            
            // A null exception fails every `is` test, so it lands on the default. A
            // WindowsHelloUnsupportedException fails the first predicate and matches the second.
            var errorStrategy = _errorStrategies.FirstOrDefault(s => s.UseStrategy(exception)) ?? _defaultErrorStrategy;

            TitleText.Text = errorStrategy.Title;
            BodyText.Text = errorStrategy.Body;
            PrimaryButtonText.Text = errorStrategy.PrimaryButtonText;
            // None of the built strategies pass a click action, so this is null for all of them
            // and a click only runs the completion step.
            _primaryButtonClick = errorStrategy.PrimaryButtonClick;

            // The secondary button is only made visible here and never hidden, so without
            // secondary text it keeps the visibility set in markup.
            if (!string.IsNullOrWhiteSpace(errorStrategy.SecondaryButtonText))
            {
                SecondaryButtonText.Text = errorStrategy.SecondaryButtonText;
                _secondaryButtonClick = errorStrategy.SecondaryButtonClick;
                SecondaryButton.Visibility = Visibility.Visible;
            }
        }

        private void PrimaryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HandleButtonClick(_primaryButtonClick);
        }
        
        private void SecondaryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            HandleButtonClick(_secondaryButtonClick);
        }

        /// <summary>
        /// The two guarded blocks are separate so an exception from the button action is reported
        /// without stopping the completion step.
        /// </summary>
        private void HandleButtonClick(Action handle)
        {
            try
            {
                if (handle != null)
                {
                    handle();
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorAndReport(ex.ToString(), ex);
            }
            
            try
            {
                if (_onErrorHandled != null)
                {
                    _onErrorHandled();
                }
                else
                {
                    _navigationService.NavigateToPreviousPageAndMinimize(_getDefaultPage);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorAndReport(ex.ToString(), ex);
                // The page still leaves when the callback fails. This call sits outside any try,
                // so an exception from it escapes the click handler.
                _navigationService.NavigateToPreviousPageAndMinimize(_getDefaultPage);
            }
        }
        
        /// <summary>
        /// Pairs an exception predicate with the texts and optional click actions shown on the
        /// page.
        /// </summary>
        private class ErrorStrategy
        {
            public Func<Exception, bool> UseStrategy { get; private set; }
            public string Title { get; private set; }
            public string Body { get; private set; }
            public string PrimaryButtonText { get; private set; }
            public Action PrimaryButtonClick { get; private set; }
            public string SecondaryButtonText { get; private set; }
            public Action SecondaryButtonClick { get; private set; }

            public ErrorStrategy(
                Func<Exception, bool> useStrategy,
                string title,
                string body,
                string primaryButtonText = null,
                Action primaryButtonClick = null,
                string secondaryButtonText = null,
                Action secondaryButtonClick = null)
            {
                UseStrategy = useStrategy;
                Title = title;
                Body = body;
                // Falls back to the localized OK label so the primary button always has text. The
                // secondary text has no fallback, and leaving it null is what keeps that button
                // from being shown.
                PrimaryButtonText = primaryButtonText ?? LocalizationResources.DesktopAuthenticator_ErrorPage_Button_OK;
                PrimaryButtonClick = primaryButtonClick;
                SecondaryButtonText = secondaryButtonText;
                SecondaryButtonClick = secondaryButtonClick;
            }
        }
    }
}
