using System.Collections.Generic;

namespace ObmeLia.Utilities.Services {
	/// <summary>
	/// Abstract interface for services that store key material (private keys themselves).
	///
	/// All values stored using implementations of this interface should be stored by a key, e.g.
	///
	///		var service = new SomeKeyStorageService();
	///		service.StoreKey("KEY 1", value);
	///		var retrievedValue = service.RetrieveKey("KEY 1");
	///		// value == retrievedValue
	///
	/// These values should not be shared between users and should only be available to the user that owns them.
	/// </summary>
	public interface IKeyStorageService {
		/// <summary>
		/// Stores a value with the key specified.
		/// </summary>
		/// <param name="name">The key in which to store the value at.</param>
		/// <param name="bytes">The bytes of value of the key to store.</param>
		void StoreKey(string name, byte[] bytes);

		/// <summary>
		/// Retrieves the value at the key name specified. Should throw if the value does not exist.
		/// </summary>
		/// <param name="name">The key in which to retrieve the value for.</param>
		/// <returns>The value of this key requested.</returns>
		byte[] RetrieveKey(string name);

		/// <summary>
		/// Deletes the keys given in the field.
		/// </summary>
		/// <param name="names">The keys to delete.</param>
		void DeleteKeys(IEnumerable<string> names);

		/// <summary>
		/// Retrieves the value at the key name specified if it exists, or returns null if it does not.
		/// This is the safe version of RetrieveKey, and should be used in preference to RetrieveKey if any method
		/// is going to check if a return value is null.
		/// </summary>
		/// <param name="name">The key in which to retrieve the value for.</param>
		/// <returns>The value of this key requested as a byte[], or null if it does not exist.</returns>
		byte[] TryRetrieveKey(string name);
	}
}
