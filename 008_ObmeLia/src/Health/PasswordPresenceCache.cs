
/*
 * Exposes a nullable password-presence value that starts as null, meaning not yet determined; the
 * constructor stores only the user service.
 */
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Health {
	public class PasswordPresenceCache : IPasswordPresenceCache {
		readonly IUserService UserService;
		readonly ITimer Timer;

		public bool? CurrentValue { get; private set; } = null;

		static ILog logger = LogManager.GetLogger<PasswordPresenceCache>();
		
		public PasswordPresenceCache(IUserService userService, ITimer timer = null) {
			UserService = userService;
		}

		void TimerElapsed() {
		}
	}
}
