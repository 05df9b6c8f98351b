/*
 * Holds the entries shown in the navigation flyout, built once when the state is constructed. They
 * sit in an ObservableCollection, so bound views see items that are later added or removed.
 * Assigning a new collection through FlyoutItems raises no change notification, because the class
 * implements no property-change interface.
 */
using System.Collections.ObjectModel;
using static LanteLor.Components.NavigationFlyout;
using LanteLor.Models;
using LanteLor.Resources;

namespace LanteLor.State
{
	public class MenuState
	{
		private ObservableCollection<FlyoutItem> _flyoutItems;
		public ObservableCollection<FlyoutItem> FlyoutItems { get => _flyoutItems; set {_flyoutItems=value; } }

		public MenuState()
		{
			// Builds three entries in a fixed order: Home, CalriLia and Preferences. Each gets a
			// MenuItems value, the result of LanteLor.Apps.Client.b called with the same number
			// and key string, a flag (true, false, true) and its localized label.
			FlyoutItems = new ObservableCollection<FlyoutItem> { new FlyoutItem(MenuItems.Home, LanteLor.Apps.Client.b("È\u0096Ï\u008cÌ\u0092Ý\u009cà\u0095æ\u0085ý\u0081óÿà\u0095æ\u0085ÿ\u0099ë\u0085ý\u0097ß\u0090Ê\u008eÇÌ\u0096ÊÂÌ\u0085ý\u0098ê\u0081Ê\u009eÌ\u009eÞ\u0096Þ\u0096\u0099!", 420095, "M0F0BPDPJADIPL6418IUML3D13F2G9DJPL3TQ18QMO5QJM65HHPMRIOO0LULN0I9G298I6302O2K50A27FN0FA1DRMJ0IGG18A5ESQK0P4E15R6D558E5AR63SME29UD5OITMJNPJLJC"), true, LocalizationResources.FlyoutMenu_Home), new FlyoutItem(MenuItems.CalriLia, LanteLor.Apps.Client.b("È\u0096Ï\u008cÌ\u0092Ý\u009cà\u0095æ\u0085ý\u0081óÿè\u0095ñ\u0085ÿê\u0090æ\u008bý\u009aï\u009bÿà\u0095æ\u0085ÿ\u0099ë\u0085ý\u0097ß\u0090Ê\u008eÇÌ\u0096ÊÂÌ\u0085ý\u0098ê\u0081Ê\u009eÌ\u009eÞ\u0096Þ\u0096\u0099!", 420095, "M0F0BPDPJADIPL6418IUML3D13F2G9DJPL3TQ18QMO5QJM65HHPMRIOO0LULN0I9G298I6302O2K50A27FN0FA1DRMJ0IGG18A5ESQK0P4E15R6D558E5AR63SME29UD5OITMJNPJLJC"), false, LocalizationResources.FlyoutMenu_CalriLia), new FlyoutItem(MenuItems.Preferences, LanteLor.Apps.Client.b("È\u0096Ï\u008cÌ\u0092Ý\u009cà\u0095æ\u0085ý\u0081óÿÇÌ\u0096ÊÂÌ\u0085ÿ\u008dÈÌ\u0085ý\u009bÌ\u0085Ê\u0096ÓÌ\u009aÉÌ\u0092ÿê\u008c×\u0098ú\u008fßÎ\u0014í\u0091ý\u008eü\u0012ÿÐ\u008cÊÈÌ\u0097Í\u0092ù\u009eÞ\u0000", 420095, "M0F0BPDPJADIPL6418IUML3D13F2G9DJPL3TQ18QMO5QJM65HHPMRIOO0LULN0I9G298I6302O2K50A27FN0FA1DRMJ0IGG18A5ESQK0P4E15R6D558E5AR63SME29UD5OITMJNPJLJC"), true, LocalizationResources.FlyoutMenu_Preferences)}; //Initialize menu here
		}
	}
}
