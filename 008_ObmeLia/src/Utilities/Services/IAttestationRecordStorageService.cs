/*
 * Stores, retrieves and removes a JWT attestation record keyed by akey.
 */
namespace ObmeLia.Utilities.Services;

public interface IAttestationRecordStorageService
{
    void StoreAttestationRecord(string akey, string jwt);
    string RetrieveAttestationRecord(string akey);
    void RemoveAttestationRecord(string akey);
}
