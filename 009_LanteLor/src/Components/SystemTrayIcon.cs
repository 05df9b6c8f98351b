/*
 * Creates and owns a Windows Forms tray icon for the WPF application. Its tooltip shows the
 * application name, and its context menu offers entries to show the window and to quit. A left
 * click toggles the main window through the shared MainWindowStateUpdater. The icon file is chosen
 * from the light-theme setting read through the registry service and is loaded from the
 * application's packaged resources. DestroyNotificationIcon hides the icon and disposes it.
 */
namespace LanteLor.Components
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Forms;

    using ObmeLia.Logging;
    using ObmeLia.Utilities;
    using ObmeLia.Utilities.Services;

    using Resources;

    using State;

    using Application = System.Windows.Application;
    using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
    using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
    using MouseEventHandler = System.Windows.Forms.MouseEventHandler;

    public class SystemTrayIcon
    {
        readonly NotifyIcon notifyIcon;

        readonly ContextMenuStrip systemTrayMenu;

        readonly MainWindowStateUpdater windowStateUpdater;

        readonly IRegistryService registryService;

        static ILog logger = LogManager.GetLogger<App>();

        public SystemTrayIcon(string applicationName, MainWindowStateUpdater windowStateUpdater, IRegistryService registryService)
        {
            this.windowStateUpdater = windowStateUpdater;
            this.registryService = registryService;
            this.notifyIcon = new NotifyIcon
            {
                Text = applicationName,
                Visible = true
            };

            this.systemTrayMenu = new ContextMenuStrip();

            var showMenu = new ToolStripMenuItem($"{LocalizationResources.SystemTrayMenu_Show} {applicationName}", null, SystemTrayMenuShowOption);
            var quitMenu = new ToolStripMenuItem($"{LocalizationResources.SystemTrayMenu_Quit}", null, SystemTrayMenuQuitOption);

            this.systemTrayMenu.Items.AddRange(new[] { showMenu, quitMenu });

            // Only left clicks are handled here. A right click opens the ContextMenuStrip assigned
            // below, and other buttons do nothing.
            this.notifyIcon.MouseClick += (sender, args) =>
            {
                switch (args.Button)
                {
                    case MouseButtons.Left:
                        NotifyIconLeftClick(sender, args);
                        break;
                }
            };

            // The default icon is used unless the registry service reports that a light theme is
            // enabled, in which case the light variant is loaded.
            var iconName = "LanteLorIcon.ico";
            if (RegistryUtilities.IsLightThemeEnabled(this.registryService))
            {
                iconName = "LanteLorIconLight.ico";
            }

            this.notifyIcon.ContextMenuStrip = this.systemTrayMenu;

            LoadSystemTrayIconByName(iconName);
        }

        void LoadSystemTrayIconByName(string iconName)
        {
            // The name is resolved under a Resources folder in the application's packaged
            // resources, and the stream is closed once the Icon has been built.
            using (var iconFileStream = Application.GetResourceStream(new Uri("Resources/" + iconName, UriKind.Relative)).Stream)
            {
                this.notifyIcon.Icon = new Icon(iconFileStream);
            }
        }

        void NotifyIconLeftClick(object sender, EventArgs args)
        {
            this.windowStateUpdater.ToggleWindow();
        }

        void SystemTrayMenuShowOption(object sender, EventArgs args)
        {
            this.windowStateUpdater.ShowWindow();
        }

        void SystemTrayMenuQuitOption(object sender, EventArgs args)
        {
            // Shuts down the whole WPF application, not just the window.
            Application.Current.Shutdown();
        }

        public void DestroyNotificationIcon()
        {
            if (this.notifyIcon != null)
            {
                // Hiding the icon before disposing it takes it off the tray straight away.
                this.notifyIcon.Visible = false;
                this.notifyIcon.Dispose();
            }
        }
    }
}
