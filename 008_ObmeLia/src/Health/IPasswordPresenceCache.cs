namespace ObmeLia.Health {
	/// <seealso cref="IHealthInformationService.IsPasswordSet(string)"/>
	/// <seealso cref="PasswordPresenceCache"/>
	public interface IPasswordPresenceCache {
		/// <summary>
		/// Check the current state of password presence. The value is null until it has been determined.
		/// <para/>
		/// If true, we either detected a cached TPM user key or detected that regular user password was used (this usually
		/// implies that the user set a password).
		///
		/// If false, a TPM user key was not found.
		/// </summary>
		bool? CurrentValue {
			// A null value means the state is not yet known, not that no password is set.
			get;
		}
	}
}
