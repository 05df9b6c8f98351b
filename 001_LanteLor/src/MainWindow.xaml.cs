/*
 * Hosts the main window, whose frame shows one page at a time, built from the injected services
 * and the App's Redux store. Loading keeps a reference to the App, starts a CalriLia status fetch
 * that ends by dispatching CalriLiaStatusAction, and opens HealthCheck. Restoring the window while
 * HealthCheck is showing repeats the fetch and dispatches a health check action. Flyout choices
 * swap the frame to a newly built page or shut the application down.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanteLor.Components;
using LanteLor.Pages;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Web;
using Redux;

namespace LanteLor
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// When true, Window_Loaded pins the window to the bottom-right of the work area and
		/// left-button dragging is disabled.
		/// </summary>
		public bool LockWindow;
		public IActionCreator ActionCreator { get; private set; }
		private readonly IProcessService processService;
		private readonly IRegistryService registryService;
		private readonly ITimeService timeService;
		private readonly ISparkleService sparkleService;
		private readonly IFileService fileService;
		private readonly ISystemService systemService;
		/// <summary>
		/// Set only in Window_Loaded, and only when Application.Current is an App; the state,
		/// flyout and menu handlers all read app.Store from it.
		/// </summary>
		private App app;

		private async Task GetCalriLiaStatus()
		{
			var store = app.Store;
			var status = await app.CalriLiaService.GetStatus();
			store.Dispatch(new CalriLiaStatusAction(status));
		}

		public MainWindow(IActionCreator actionCreator, IRegistryService registryService, IProcessService processService, ITimeService timeService, ISparkleService sparkleService, IFileService fileService, ISystemService systemService)
		{
			ActionCreator = actionCreator;
			this.registryService = registryService;
			this.processService = processService;
			this.timeService = timeService;
			this.sparkleService = sparkleService;
			this.fileService = fileService;
			this.systemService = systemService;

			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs eventArgs)
		{
			if (Application.Current is App app)
			{
				this.app = app;
				// The returned task is not awaited, so navigation to HealthCheck goes ahead while
				// the status request is still running.
				Dispatcher.Invoke(GetCalriLiaStatus);

				mainFrame.Navigate(new HealthCheck(
					app.Store,
					ActionCreator,
					sparkleService,
					registryService));
			}

			if (LockWindow)
			{
				var workingArea = SystemParameters.WorkArea;
				// Right edge minus width, e.g. a work area ending at 1920 and a width of 400 give
				// Left = 1520.
				this.Left = workingArea.Right - this.Width;
				this.Top = workingArea.Bottom - this.Height;
			}
		}

		private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (!LockWindow && e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				DragMove();
			}
		}

		private void Window_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Normal)
			{
				// The refresh only runs when the frame is showing HealthCheck; other pages are
				// left as they are.
				if (mainFrame != null && mainFrame.Content is HealthCheck)
				{
					Dispatcher.Invoke(GetCalriLiaStatus);
					app.Store.Dispatch(ActionCreator.PerformHealthCheck(true, null));
				}
			}
		}

		private void FlyoutButton_Click(object sender, RoutedEventArgs e)
		{
			flyout.Show(app.Store);
		}

		private void Flyout_MenuItemClicked(NavigationFlyout.MenuItems item)
		{
			switch (item)
			{
				case NavigationFlyout.MenuItems.Home:
					FlyoutNavigate(new HealthCheck(
						app.Store,
						ActionCreator,
						sparkleService,
						registryService));
					break;
				case NavigationFlyout.MenuItems.CalriLia:
					// Blank or whitespace scopes are dropped first, so ["", "a"] counts as one
					// scope and opens the registered servers page, while ["", " "] opens
					// CalriLiaHome.
					var scopes = app.Store.GetState().CalriLiaStatus.Status.RegisteredScopes.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
					if (scopes.Count > 0)
					{
						FlyoutNavigate(new CalriLiaRegisteredServers(
							app.Store,
							app.CalriLiaService,
							scopes));
					}
					else
					{
						FlyoutNavigate(new CalriLiaHome(
							app.Store,
							app.CalriLiaService));
					}
					break;
				case NavigationFlyout.MenuItems.Preferences:
					FlyoutNavigate(new Preferences(app.Store, registryService, processService, timeService, sparkleService));
					break;
				case NavigationFlyout.MenuItems.Quit:
					Application.Current.Shutdown();
					break;
			}
		}

		/// <summary>
		/// Discards the frame's back history before navigating, so each flyout choice starts a
		/// fresh page stack, then closes the flyout.
		/// </summary>
		private void FlyoutNavigate(Page p)
		{
			mainFrame.ClearBackStack();
			mainFrame.Navigate(p);
			flyout.Hide();
		}
	}
}
