/*
 * Reduces the application's Redux state: Execute builds a new AppState for each action by passing
 * every old slice and the action to that slice's reducer. Most slice reducers return the old value
 * unless the action's type matches, and on a match they replace the value with the action's
 * payload. Health check data is merged rather than replaced, the preferences slice never changes,
 * and the menu slice is edited in place and returned as the same instance. Health state is itself
 * split into two sub-reducers.
 */
using System;
using System.Linq;
using Common.Logging;
using LanteLor.Models;
using LanteLor.State.Actions;
using ObmeLia.Health;
using ObmeLia.Web;
using Redux;

namespace LanteLor.State
{
	public static class AppStateReducer
	{
		private static ILog logger = LogManager.GetLogger(nameof(AppStateReducer));

		public static AppState Execute(AppState oldState, IAction action)
		{
			// Logs the concrete action type at debug level for every dispatch.
			logger.Debug($"reducer processing action [{action.GetType().Name}]");

			return new AppState
			{
				HealthState = HealthStateReducer(oldState.HealthState, action),
				RemediationState = RemediationStateReducer(oldState.RemediationState, action),
				Preferences = PreferencesReducer(oldState.Preferences, action),
				RemediationResources = RemediationResourcesReducer(oldState.RemediationResources, action),
				HealthStatusResources = HealthStatusResourceReducer(oldState.HealthStatusResources, action),
				DeviceName = DeviceNameReducer(oldState.DeviceName, action),
				ApplicationName = ApplicationNameReducer(oldState.ApplicationName, action),
				ApplicationVersion = ApplicationVersionReducer(oldState.ApplicationVersion, action),
				ApplicationUpdateAvailable = ApplicationUpdateAvailableReducer(oldState.ApplicationUpdateAvailable, action),
				MenuState = MenuStateReducer(oldState.MenuState, action),
				CalriLiaStatus = CalriLiaStatusReducer(oldState.CalriLiaStatus, action)
			};
		}
		/// <summary>
		/// Always returns a new HealthState, even when neither sub-reducer changes anything.
		/// </summary>
		public static HealthState HealthStateReducer(HealthState oldState, IAction action)
		{
			logger.Debug($"reducer processing health state [{action.GetType().Name}]");

			return new HealthState
			{
				HealthCheckData = HealthCheckReducer(oldState.HealthCheckData, action),
				PerformingHealthCheck = PerformingHealthCheckReducer(oldState.PerformingHealthCheck, action)
			};
		}

		/// <summary>
		/// Tracks whether a check is running: PerformHealthCheckAction turns it on, a
		/// HealthCheckAction result turns it off, and any other action keeps the old value.
		/// </summary>
		public static bool PerformingHealthCheckReducer(bool oldState, IAction action)
		{
			bool newState = oldState;

			if (action is PerformHealthCheckAction)
			{
				newState = true;
			}
			else if (action is HealthCheckAction)
			{
				newState = false;
			}

			return newState;
		}

		public static RemediationState RemediationStateReducer(RemediationState oldState, IAction action)
		{
			// All four fields are copied from the action into a new state; clearing yields a
			// RemediationState whose properties are all left at their defaults.
			if (action is ActionRequiredAction ara)
			{
				return new RemediationState()
				{
					Failures = ara.Failures,
					HelpdeskText = ara.HelpdeskText,
					RequiredVersion = ara.RequiredVersion,
					RemediationMessages = ara.RemediationMessages
				};
			}
			else if (action is ClearRemediationStateAction)
			{
				return new RemediationState();
			}
			return oldState;
		}

		public static IHealthCheckData HealthCheckReducer(IHealthCheckData oldData, IAction action)
		{
			if (action is HealthCheckAction hca)
			{
				// The incoming data's Merge combines it with the previous data, and its result
				// becomes the new slice value.
				return hca.Data.Merge(oldData);
			}
			else
			{
				return oldData;
			}
		}

		public static AppPreferences PreferencesReducer(AppPreferences oldPreferences, IAction action)
		{
			// Returns the old preferences for every action, so no dispatched action alters
			// preferences.
			return oldPreferences;
		}

		public static Models.RemediationResources RemediationResourcesReducer(Models.RemediationResources oldState, IAction action)
		{
			if (action is SetRemediationResourcesAction srr)
			{
				return srr.RemediationResources;
			}
			return oldState;
		}

		public static Models.HealthStatusResources HealthStatusResourceReducer(Models.HealthStatusResources oldState, IAction action)
		{
			if (action is SetHealthStatusResourcesAction shsr)
			{
				return shsr.HealthStatusResources;
			}
			return oldState;
		}

		public static string DeviceNameReducer(string oldState, IAction action)
		{
			if (action is HealthCheckAction hca)
			{
				// A HealthCheckAction with null Data yields a null device name, replacing any
				// earlier value.
				return hca.Data?.DeviceName;
			}
			if (action is DeviceNameAction dn)
			{
				return dn.DeviceName;
			}
			return oldState;
		}

		public static string ApplicationNameReducer(string oldState, IAction action)
		{
			if (action is ApplicationNameAction an)
			{
				return an.ApplicationName;
			}
			return oldState;
		}

		public static string ApplicationVersionReducer(string oldState, IAction action)
		{
			if (action is ApplicationVersionAction av)
			{
				return av.ApplicationVersion;
			}
			return oldState;
		}

		public static bool ApplicationUpdateAvailableReducer(bool oldState, IAction action)
		{
			if (action is ApplicationUpdateAvailableAction av)
			{
				return av.ApplicationUpdateAvailable;
			}
			return oldState;
		}

		public static MenuState MenuStateReducer(MenuState state, IAction action)
		{
			// Mutates the existing FlyoutItems collection and returns the same MenuState instance.
			if (action is MenuItemUpdateAction updateAction)
			{
				try
				{
					var item = state.FlyoutItems.FirstOrDefault(i => i.Tag == updateAction.ItemTag);
					// If no item has the tag, item is null, IndexOf gives -1, and the indexer
					// throws; the catch below logs the exception and leaves the menu unchanged.
					var index = state.FlyoutItems.IndexOf(item);
					state.FlyoutItems[index] = FlyoutItem.Apply(item, updateAction.Update);
				}
				catch (Exception e)
				{
					logger.Error("Error reducing menu state", e);
				}
			}

			return state;
		}

		public static CalriLiaStatus CalriLiaStatusReducer(CalriLiaStatus oldState, IAction action)
		{
			if (action is CalriLiaStatusAction dcsa)
			{
				// The status is replaced whole by the action's value, with no merge.
				return dcsa.CalriLiaStatus;
			}
			return oldState;
		}
	}
}
