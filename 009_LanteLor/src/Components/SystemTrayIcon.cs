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
    using ContextMenu = System.Windows.Forms.ContextMenu;
    using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
    using MouseEventHandler = System.Windows.Forms.MouseEventHandler;

    public class SystemTrayIcon
    {
        readonly NotifyIcon notifyIcon;

        readonly ContextMenu systemTrayMenu;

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

            this.systemTrayMenu = new ContextMenu();

            var showMenu = new MenuItem($"{LocalizationResources.SystemTrayMenu_Show} {applicationName}", SystemTrayMenuShowOption);
            var quitMenu = new MenuItem($"{LocalizationResources.SystemTrayMenu_Quit}", SystemTrayMenuQuitOption);

            this.systemTrayMenu.MenuItems.AddRange(new[] { showMenu, quitMenu });

            this.notifyIcon.MouseClick += (sender, args) =>
            {
                switch (args.Button)
                {
                    case MouseButtons.Left:
                        NotifyIconLeftClick(sender, args);
                        break;
                }
            };

            var iconName = "LanteLorIcon.ico";
            if (RegistryUtilities.IsLightThemeEnabled(this.registryService))
            {
                iconName = "LanteLorIconLight.ico";
            }

            this.notifyIcon.ContextMenu = this.systemTrayMenu;

            LoadSystemTrayIconByName(iconName);
        }

        void LoadSystemTrayIconByName(string iconName)
        {
            using (var iconFileStream = Application.GetResourceStream(new Uri("Resources/" + iconName)).Stream)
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
            Application.Current.Shutdown();
        }

        public void DestroyNotificationIcon()
        {
            if (this.notifyIcon != null)
            {
                this.notifyIcon.Visible = false;
                this.notifyIcon.Dispose();
            }
        }
    }
}
