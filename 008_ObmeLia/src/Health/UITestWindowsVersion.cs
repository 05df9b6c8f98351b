/*
 * API() and HumanReadable() return the two strings given to the constructor unchanged, so this
 * IWindowsVersion yields fixed values without reading the running system.
 */
using System;

namespace ObmeLia.Health
{
	public class UITestWindowsVersion : IWindowsVersion
	{
		private readonly String _OSVersion;
		private readonly String _OSVersionHumanReadable;

		public String OSVersion => _OSVersion;
		public String OSVersionHumanReadable => _OSVersionHumanReadable;

		public UITestWindowsVersion(String osVersion, String osVersionHumanReadable)
		{
			this._OSVersion = osVersion;
			this._OSVersionHumanReadable = osVersionHumanReadable;
		}

		public String API()
		{
			return OSVersion;
		}

		public String HumanReadable()
		{
			return OSVersionHumanReadable;
		}
	}
}
