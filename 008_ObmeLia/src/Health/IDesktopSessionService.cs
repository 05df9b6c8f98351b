using System;
using ObmeLia.Health;

namespace ObmeLia.Health {
	/// <summary>
	/// Service for retrieving tokens. Each token uses the key provided to save a unique token with
	/// the default expiration being 60 seconds in the future unless otherwise specified. A token will be reused if
	/// it was fetched within its designated expiration and regeneration is not requested.
	/// </summary>
	public interface IDesktopSessionService {
		/// <summary>
		/// Returns a token associated with the <paramref name="key"/> provided with a duration of 60 seconds or until
		/// disk cleanup occurs
		/// </summary>
		/// <param name="key">a distinct key used to decide what token to return, newly generated tokens are stored with
		/// this key</param>
		/// <param name="shouldRegenDesktopSessionToken">When true, regenerates the token rather than using the cached
		/// value</param>
		/// <returns>A desktop session token</returns>
		string FetchToken(string key, bool shouldRegenDesktopSessionToken = false);

		/// <summary>
		/// Returns a token associated with the <paramref name="key"/> provided with a specified duration in seconds
		/// </summary>
		/// <param name="key">a distinct key used to decide what token to return, newly generated tokens are stored with
		/// this key</param>
		/// <param name="expiration">A duration the token is valid before being regenerated</param>
		/// <param name="shouldRegenDesktopSessionToken">When true, regenerates the token rather than using the cached
		/// value</param>
		/// <returns>A desktop session token</returns>
		string FetchToken(string key, DateTime expiration, bool shouldRegenDesktopSessionToken = false);
	}
}
