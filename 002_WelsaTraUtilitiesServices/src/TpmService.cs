using System;
using System.Linq;
using System.Security.Cryptography;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using Tpm2Lib;

namespace WelsaTra.Utilities.Services;

/// <summary>
/// Wraps TPM key work for callers that pass in an open ITpm. Every method that builds a primary
/// storage key flushes it before returning, so transient handles never pile up across calls.
/// </summary>
public class TpmService : ITpmService
{
    private static readonly ILog _logger = LogManager.GetLogger<TpmService>();
    
    private const TpmAlgId HashingAlgorithm = TpmAlgId.Sha256;
    private const EccCurve Curve = EccCurve.NistP256;  // P-256 is secp256r1
    
    private readonly IConfigurationService _configurationService;
    private readonly ILocalDataService _localDataService;
    private readonly IKeyStorageService _keyStorageService;
    
    /// <summary>
    /// Serialises the persistent-key bookkeeping so two callers cannot count the same free slot or
    /// record the same handle twice.
    /// </summary>
    private readonly object _persistentKeyLock = new();

    public TpmService(
        IConfigurationService configurationService,
        ILocalDataService localDataService,
        IKeyStorageService keyStorageService
    )
    {
        _configurationService = configurationService;
        _localDataService = localDataService;
        _keyStorageService = keyStorageService;
    }

    public (TpmPublic publicKey, TpmPrivate privateKey) CreateSigningKey(ITpm tpm)
    {
        // Create an elliptic curve key that can be used to sign.
        var ownerAuth = tpm.OwnerAuth;
        
        // The primary key is rebuilt from the same template on every call rather than cached. Keys
        // created under it can only be loaded again if this template stays unchanged.
        var primaryStorageKey = GetPrimaryStorageKey(tpm);

        var eccParms = new EccParms(
            new SymDefObject(),
            new SchemeEcdsa(HashingAlgorithm),
            Curve,
            new NullKdfScheme()
        );
        
        var eccPoint = new EccPoint();

        // Changing these attributes or parameters changes the key's public area, so keys already
        // stored elsewhere would no longer match what this code creates.
        var publicParams = new TpmPublic(
            HashingAlgorithm,
            ObjectAttr.FixedParent | ObjectAttr.FixedTPM | ObjectAttr.SensitiveDataOrigin | ObjectAttr.UserWithAuth | ObjectAttr.SignEncrypt,
            null,
            eccParms,
            eccPoint
        );
        
        // Generate key pair
        var privateKey = tpm.Create(
            primaryStorageKey,
            new SensitiveCreate(ownerAuth, null),
            publicParams,
            null,
            new PcrSelection[0],
            out var publicKey,
            out _,
            out _,
            out _
        );

        // Only the transient primary is flushed here. The returned key pair is data, not a loaded
        // handle.
        CleanupHandle(tpm, primaryStorageKey);

        return (publicKey, privateKey);
    }

    public (TpmPublic publicKey, TpmPrivate privateKey) CreateEncryptionKey(ITpm tpm)
    {
        var ownerAuth = tpm.OwnerAuth;
        
        var primaryStorageKey = GetPrimaryStorageKey(tpm);

        var rsaParams = new RsaParms(
            new SymDefObject(),
            new NullAsymScheme(),
            2048,
            0
        );
        
        // Create a 2048 RSA public key
        var rsaUnique = new Tpm2bPublicKeyRsa();

        var publicParams = new TpmPublic(
            HashingAlgorithm,
            ObjectAttr.Decrypt | ObjectAttr.FixedParent | ObjectAttr.FixedTPM | ObjectAttr.SensitiveDataOrigin | ObjectAttr.UserWithAuth | ObjectAttr.SignEncrypt,
            null,
            rsaParams,
            rsaUnique
        );
        
        // Generate key pair
        var privateKey = tpm.Create(
            primaryStorageKey,
            new SensitiveCreate(ownerAuth, null),
            publicParams,
            null,
            new PcrSelection[0],
            out var publicKey,
            out _,
            out _,
            out _
        );

        CleanupHandle(tpm, primaryStorageKey);

        return (publicKey, privateKey);
    }

    /// <summary>
    /// Returns a transient handle that the caller owns and should release with CleanupHandle. The
    /// byte arrays must be in TPM wire form, as produced by Marshaller.
    /// </summary>
    public TpmHandle LoadKey(ITpm tpm, byte[] publicKeyBytes, byte[] privateKeyBytes)
    {
        var privateKey = Marshaller.FromTpmRepresentation<TpmPrivate>(privateKeyBytes);
        var publicKey = Marshaller.FromTpmRepresentation<TpmPublic>(publicKeyBytes);

        var primaryStorageKey = GetPrimaryStorageKey(tpm);

        var loadedHandle = tpm.Load(primaryStorageKey, privateKey, publicKey);
        CleanupHandle(tpm, primaryStorageKey);

        return loadedHandle;
    }

    /// <summary>
    /// Returns either a persistent handle or a transient one, and the caller cannot tell which from
    /// the return type. Passing the result to CleanupHandle is correct in both cases, because
    /// persistent handles are left alone.
    /// </summary>
    public TpmHandle LoadPersistentKey(ITpm tpm, byte[] publicKeyBytes, byte[] privateKeyBytes, string privateKeyName)
    {
        lock (_persistentKeyLock)
        {
            // First, try to locate a persisted key matching the provided public/private key bytes.
            if (TryLoadPersistentHandle(tpm, privateKeyName, out var persistentHandle))
            {
                _logger.Info($"Loaded persistent key for {privateKeyName} at address {persistentHandle.handle}");
                return persistentHandle;
            }

            // No persisted key was found, so create/load the key that we need to persist.
            var tpmHandle = LoadKey(tpm, publicKeyBytes, privateKeyBytes);
        
            // Determine the number of persisted keys we are allowed to save - if this key would exceed our limit,
            // return the non-persisted key.
            var persistedTpmHandleNames = _localDataService.GetPersistedTpmHandleNames();
            var maxNumberOfPersistedKeys = _configurationService.GetMaxPersistedTpmKeys();

            // The limit is checked against local records, not against the chip. Keys persisted by
            // other software count only through GetFreePersistentKeyHandle.
            if (persistedTpmHandleNames.Length >= maxNumberOfPersistedKeys)
            {
                _logger.Info($"Key {privateKeyName} will not be persisted since the persistence limit of {maxNumberOfPersistedKeys} has been reached");
                return tpmHandle;
            }
            
            // At this point we need to (attempt to) persist the key into the TPM. First, find a handle that we want to
            // persist to.
            persistentHandle = GetFreePersistentKeyHandle(tpm);

            // If no persisted handles are available, just return the non-persisted key.
            if (persistentHandle == null)
            {
                _logger.Info($"Key {privateKeyName} will not be persisted since there is no space on the device");
                return tpmHandle;
            }
            
            // At this point we know that we have a persistent handle that we can use, so attempt to persist our key.
            var persistResult = TryPersistKey(tpm, tpmHandle, persistentHandle, privateKeyName);

            if (persistResult)
            {
                // If we successfully persisted the key, add the information to our records.
                _localDataService.SavePersistentTpmHandle(privateKeyName, persistentHandle.handle);
                
                // TryPersistKey has already flushed the transient copy, so only the persistent
                // handle remains valid.
                return persistentHandle;
            }
            
            // Otherwise, just return the non-persisted key.
            return tpmHandle;
        }
    }

    /// <summary>
    /// Calls that are not nested re-enter the same lock from RemoveAllPersistedKeys. This works
    /// because C# lock is reentrant on the same thread.
    /// </summary>
    public void RemovePersistedKeyIfPresent(ITpm tpm, string keyName)
    {
        lock (_persistentKeyLock)
        {
            // Try to locate the key by name - if that is not found, return without doing anything.
            var persistedKeyHandle = _localDataService.GetPersistentTpmHandle(keyName);

            if (!persistedKeyHandle.HasValue)
            {
                return;
            }
            
            var persistedKeyTpmHandle = new TpmHandle(persistedKeyHandle.Value);
            
            // Try to clear the persisted handle out.
            try
            {
                // Evicting a persistent handle uses that same handle as both object and target.
                tpm.EvictControl(TpmRh.Owner, persistedKeyTpmHandle, persistedKeyTpmHandle);
            }
            catch (TpmException e)
            {
                // A missing handle still counts as removed, so the local records below are cleared
                // anyway. Any other TPM error leaves the records in place.
                if (e.ErrorString == "Handle")
                {
                    _logger.Info($"No persistent key found for {keyName}; nothing to remove");
                }
                else
                {
                    throw;
                }
            }
            
            // Log that we've cleared the key record.
            _logger.Info($"Key {keyName} at {persistedKeyHandle} has been removed from persistent memory");
            
            // Remove it from our persisted key storage and from our persistent handles mapping.
            
            _keyStorageService.DeleteKeys(new [] {GetHandleQualifiedNameFileName(keyName)});
            _localDataService.RemovePersistentHandle(keyName);
        }
    }

    public void RemoveAllPersistedKeys(ITpm tpm)
    {
        lock (_persistentKeyLock)
        {
            // The names are read once before the loop, so removing entries inside the loop does
            // not disturb the iteration.
            var persistedKeyNames = _localDataService.GetPersistedTpmHandleNames();

            foreach (var keyName in persistedKeyNames)
            {
                RemovePersistedKeyIfPresent(tpm, keyName);
            }
        }
    }

    public string ExportTpmEcdsaPublicKeyAsPem(TpmPublic publicKey, bool raw = false)
    {
        return CryptoUtilities.ExportDerKeyAsPem(CryptoUtilities.ExportCngPublicKeyAsAsn1Der(CryptoUtilities.ExportTpmEcdsaPublicKeyAsCng(publicKey)), raw);
    }

    public byte[] SignData(ITpm tpm, TpmHandle signingKeyHandle, byte[] dataToSign)
    {
        // First, hash the data.
        var dataToSignHash = TpmHash.FromData(HashingAlgorithm, dataToSign);

        // The TpmHash result is passed as data to the TPM's own Hash command. With TpmRh.Null no
        // validation ticket is produced, which is why Sign receives a null ticket.
        var hash = tpm.Hash(dataToSignHash, HashingAlgorithm, TpmRh.Null, out _);
        
        // Then sign it.
        var sigToRet = tpm.Sign(signingKeyHandle, hash, null, TpmHashCheck.Null());

        // Return that signature.
        return CryptoUtilities.ExportSignatureAsAsn1Der(sigToRet as SignatureEcdsa);
    }

    public byte[] EncryptData(ITpm tpm, TpmHandle encryptionKeyHandle, byte[] dataToEncrypt)
    {
        // Encryption and decryption must use the same OAEP hash, or decryption fails.
        return tpm.RsaEncrypt(encryptionKeyHandle, dataToEncrypt, new SchemeOaep(HashingAlgorithm), null);
    }

    public byte[] DecryptData(ITpm tpm, TpmHandle encryptionKeyHandle, byte[] cipherToDecrypt)
    {
        return tpm.RsaDecrypt(encryptionKeyHandle, cipherToDecrypt, new SchemeOaep(HashingAlgorithm), null);
    }

    /// <summary>
    /// Persistent handles are never flushed, because flushing applies only to transient objects and
    /// the persisted key must survive.
    /// </summary>
    public void CleanupHandle(ITpm tpm, TpmHandle handle)
    {
        if (IsHandlePersistent(handle))
        {
            return;
        }
        
        tpm.SafeFlushContext(handle);
    }

    private TpmHandle GetPrimaryStorageKey(ITpm tpm)
    {
        var ownerAuth = tpm.OwnerAuth;

        var eccParams = new EccParms(
            new SymDefObject(TpmAlgId.Aes, 128, TpmAlgId.Cfb),
            new NullAsymScheme(),
            EccCurve.NistP256,
            new NullKdfScheme()
        );

        var eccPoint = new EccPoint();

        var publicParams = new TpmPublic(
            HashingAlgorithm,
            ObjectAttr.UserWithAuth | ObjectAttr.SensitiveDataOrigin | ObjectAttr.Restricted | ObjectAttr.Decrypt | ObjectAttr.FixedTPM | ObjectAttr.FixedParent,
            null,
            eccParams,
            eccPoint
        );

        // Owner-hierarchy primaries are deterministic for a fixed template, so the same storage
        // key comes back on each call until the owner seed changes.
        return tpm.CreatePrimary(
            TpmHandle.RhOwner,
            new SensitiveCreate(ownerAuth, null),
            publicParams,
            null,
            new PcrSelection[0],
            out _,
            out _,
            out _,
            out _
        );
    }

    private TpmHandle GetFreePersistentKeyHandle(ITpm tpm)
    {
        var (persistedKeyCount, availableKeyCount) = GetPersistentHandleCounts(tpm);

        if (availableKeyCount == 0)
        {
            return null;
        }
        
        // Check and see what handles are already in use - we don't want to overwrite anything.
        tpm.GetCapability(Cap.Handles, (uint) TpmHc.PersistentFirst, persistedKeyCount, out var handlesResult);

        if (handlesResult is not HandleArray usedHandles)
        {
            _logger.Error($"Unable to query for occupied persistent handles! Acting as if 0 are free");
            
            return null;
        }

        // Figure out the first available persistent handle.
        var persistentHandleCandidate = (uint) TpmHc.PersistentFirst;
        
        // Scans from the first persistent handle upward, stopping just below the platform range.
        // Handles missing from the list returned above are treated as free.
        while (persistentHandleCandidate <= (uint) TpmHc.PlatformPersistent - 1)
        {
            if (!Array.Exists(usedHandles.handle, h => h.handle == persistentHandleCandidate))
            {
                return new TpmHandle(persistentHandleCandidate);
            }

            persistentHandleCandidate++;
        }

        _logger.Info($"No available persistent handles found in range {(uint)TpmHc.PersistentFirst} to {(uint)TpmHc.PlatformPersistent - 1}");

        return null;
    }

    private static (uint, uint) GetPersistentHandleCounts(ITpm tpm)
    {
        // Check and see how many handles are left available.
        tpm.GetCapability(Cap.TpmProperties, (uint) Pt.HrPersistent, 2, out var getCapabilityResult);

        // Two properties starting at Pt.HrPersistent are requested. The order is expected to be
        // the count in use, then the count still available.
        if (getCapabilityResult is not TaggedTpmPropertyArray tpmPropertyArray ||
            tpmPropertyArray.tpmProperty?.Count() != 2)
        {
            _logger.Error($"Unable to query number of available persistent handles! Acting as if 0 are free.");
            
            return (0, 0);
        }

        if (tpmPropertyArray.tpmProperty[0].property != Pt.HrPersistent ||
            tpmPropertyArray.tpmProperty[1].property != Pt.HrPersistentAvail)
        {
            _logger.Error($"Unexpected result from GetCapability! Acting as if 0 are free.");
            
            return (0, 0);
        }

        var persistedKeyCount = tpmPropertyArray.tpmProperty[0].value;
        var availableKeyCount = tpmPropertyArray.tpmProperty[1].value;

        return (persistedKeyCount, availableKeyCount);
    }

    private bool TryLoadPersistentHandle(ITpm tpm, string keyName, out TpmHandle tpmHandle)
    {
        tpmHandle = null;
        var persistentHandleNameUInt = _localDataService.GetPersistentTpmHandle(keyName);

        // Return nothing - no persistent handle for the provided name.
        if (!persistentHandleNameUInt.HasValue)
        {
            return false;
        }
        
        // We found a persistent handle for the passed-in key name.

        var persistentHandle = new TpmHandle(persistentHandleNameUInt.Value);
        var expectedHandleQualifiedName = _keyStorageService.RetrieveKey(GetHandleQualifiedNameFileName(keyName));

        // This shouldn't happen - somebody is deleting keys unexpectedly, or we cache info and then clear the data
        // store, or the TPM was reset, or something along those lines. Regardless, flush out these handles and try
        // again.
        try
        {
            tpm.ReadPublic(persistentHandle, out _, out var persistedKeyHandleQualifiedName);

            // The stored qualified name ties a handle number to the exact key that was persisted.
            // Any other object found at that number is not returned.
            if (persistedKeyHandleQualifiedName.SequenceEqual(expectedHandleQualifiedName))
            {
                // Any failures from here shouldn't be retried, so set the output properly and return success.
                tpmHandle = persistentHandle;
                return true;
            }
            
            // Wasn't our key, so go ahead and remove the entry.
            _logger.Warn($"Key found at {persistentHandleNameUInt}, but it wasn't our key");
        }
        catch (TpmException e)
        {
            // Failed to find handle, so go ahead and remove the entry.
            _logger.Warn($"Expected key to be present at {persistentHandleNameUInt}, but none found", e);
        }

        // Reached on a mismatch or a TPM error. The stale record is dropped so that the caller
        // loads and persists the key again.
        _keyStorageService.DeleteKeys(new [] {GetHandleQualifiedNameFileName(keyName)});
        _localDataService.RemovePersistentHandle(keyName);

        return false;
    }

    private bool TryPersistKey(ITpm tpm, TpmHandle toPersist, TpmHandle targetHandle, string keyName)
    {
        // Persist to the specified handle.
        try
        {
            tpm.EvictControl(TpmRh.Owner, toPersist, targetHandle);
        }
        catch (Exception e)
        {
            _logger.Error($"Error occurred when persisting key {keyName}", e);
            return false;
        }
        
        _logger.Info($"Persisted {keyName} at address {targetHandle.handle}");

        // After EvictControl the persistent copy is independent, so the transient handle is no
        // longer needed.
        CleanupHandle(tpm, toPersist);

        // The qualified name is saved so that TryLoadPersistentHandle can later confirm that the
        // slot still holds this key.
        tpm.ReadPublic(targetHandle, out var _, out var handleQualifiedName);
        
        _keyStorageService.StoreKey(GetHandleQualifiedNameFileName(keyName), handleQualifiedName);

        return true;
    }
    
    private static bool IsHandlePersistent(TpmHandle handle)
    {
        // A null handle yields false rather than throwing.
        return handle?.handle is >= (uint) TpmHc.PersistentFirst and <= (uint) TpmHc.PersistentLast;
    }

    private static string GetHandleQualifiedNameFileName(string keyName)
    {
        // For example, "device" becomes "device-handlequalifiedname". Key names must not collide
        // with names ending in this suffix.
        return keyName + "-handlequalifiedname";
    }
}
