/*
 * Holds the flyout menu's items in an ObservableCollection, so bound UI sees entries that
 * MenuStateReducer replaces by tag. The constructor fills the initial list, and the reducer later
 * edits that same collection in place instead of creating a new MenuState.
 */
using LanteLor.Components;
using LanteLor.Models;
using LanteLor.Resources;
using System.Collections.ObjectModel;

namespace LanteLor.State
{
	/// <summary>
	/// Starts with Home, CalriLia and Preferences, in that order; the connect item starts
	/// inactive.
	/// </summary>
	public class MenuState
	{
		public ObservableCollection<FlyoutItem> FlyoutItems { get; set; }

		public MenuState()
		{
			FlyoutItems = new ObservableCollection<FlyoutItem>();

			FlyoutItems.Add(new FlyoutItem(
				menuItem:	NavigationFlyout.MenuItems.Home,
				icon:		"valnovan_icon_sidebar_homeDrawingImage",
				isActive:	true,
				text:		LocalizationResources.FlyoutMenu_Home));

			// Created inactive while the other two start active; any later change goes through
			// MenuStateReducer replacing this entry.
			FlyoutItems.Add(new FlyoutItem(
				menuItem:	NavigationFlyout.MenuItems.CalriLia,
				icon:		"valnovan_icon_sidebar_calriliaDrawingImage",
				isActive:	false,
				text:		LocalizationResources.FlyoutMenu_CalriLia));

			FlyoutItems.Add(new FlyoutItem(
				menuItem:	NavigationFlyout.MenuItems.Preferences,
				icon:		"valnovan_icon_sidebar_settingsDrawingImage",
				isActive:	true,
				text:		LocalizationResources.FlyoutMenu_Preferences));
		}
	}
}
