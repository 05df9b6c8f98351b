// Stand-in for the Tpm2Lib (Microsoft.TSS) TPM library, used because the package is not served and
// the TPM is a device. Tpm2 runs every command in software, in-process, with .NET crypto: ECDSA
// P-256 and RSA OAEP keys are real keys, but they never leave this process's memory protected by
// hardware. Transient handles belong to one Tpm2; persistent handles (EvictControl) live in a
// static table, so a later Tpm2 in the same process finds them, and they are gone when it exits.
// Sessions, authorisation values, PCRs and key wrapping under the parent are not modelled.
using System.Security.Cryptography;

namespace Tpm2Lib;

public sealed class Tpm2 : IDisposable
{
    private const int PersistentSlots = 7;
    private const uint TransientFirst = 0x80000000;
    private static readonly object Sync = new();
    private static readonly Dictionary<uint, Entity> Persistent = [];
    // Primaries come back the same for the same hierarchy and template, as on a real TPM.
    private static readonly Dictionary<string, byte[]> Primaries = [];
    private readonly Dictionary<uint, Entity> _transient = [];
    private uint _nextHandle = TransientFirst;
    private Tpm2Device _device;

    private sealed record Entity(TpmPublic Public, byte[] Pkcs8, byte[] QualifiedName);

    public Tpm2(Tpm2Device device) => _device = device ?? throw new ArgumentNullException(nameof(device));

    /// <summary>The owner hierarchy's auth value; empty, as on a TPM whose owner auth is unset.</summary>
    public AuthValue OwnerAuth => new();

    public TpmHandle CreatePrimary(TpmHandle primaryHandle, SensitiveCreate inSensitive, TpmPublic inPublic,
        byte[] outsideInfo, PcrSelection[] creationPCR, out TpmPublic outPublic, out CreationData creationData,
        out byte[] creationHash, out TkCreation creationTicket)
    {
        if (primaryHandle?.handle is not ((uint)TpmRh.Owner or (uint)TpmRh.Null)) throw new TpmException("Hierarchy");
        var template = primaryHandle.handle.ToString("x8") + Convert.ToHexString(inPublic.GetTpmRepresentation());
        byte[] pkcs8;
        lock (Sync)
            if (!Primaries.TryGetValue(template, out pkcs8)) Primaries[template] = pkcs8 = NewKey(inPublic);
        var entity = Build(inPublic, pkcs8, new Wire().U32(primaryHandle.handle).ToArray());
        (outPublic, creationData, creationHash, creationTicket) = (entity.Public, new(), SHA256.HashData(entity.QualifiedName), new());
        return Add(entity);
    }

    public TpmPrivate Create(TpmHandle parentHandle, SensitiveCreate inSensitive, TpmPublic inPublic,
        byte[] outsideInfo, PcrSelection[] creationPCR, out TpmPublic outPublic, out CreationData creationData,
        out byte[] creationHash, out TkCreation creationTicket)
    {
        var entity = Build(inPublic, NewKey(inPublic), Parent(parentHandle).QualifiedName);
        (outPublic, creationData, creationHash, creationTicket) = (entity.Public, new(), SHA256.HashData(entity.QualifiedName), new());
        return new TpmPrivate { buffer = entity.Pkcs8 };
    }

    public TpmHandle Load(TpmHandle parentHandle, TpmPrivate inPrivate, TpmPublic inPublic)
    {
        var parentQn = Parent(parentHandle).QualifiedName;
        Entity entity;
        try { entity = Build(inPublic, inPrivate?.buffer, parentQn); }
        catch (CryptographicException) { throw new TpmException("Integrity"); }
        // The private part must belong to the public part it is loaded with.
        if (!entity.Public.GetTpmRepresentation().AsSpan().SequenceEqual(inPublic.GetTpmRepresentation()))
            throw new TpmException("Binding");
        return Add(entity);
    }

    public byte[] Hash(byte[] data, TpmAlgId hashAlg, TpmHandle hierarchy, out TkHashcheck validation)
    {
        if (hashAlg != TpmAlgId.Sha256) throw new TpmException("Hash");
        if (data?.Length > 1024) throw new TpmException("Size");
        validation = new TkHashcheck();
        return SHA256.HashData(data ?? []);
    }

    /// <summary>Signs a digest with an ECC signing key; the signature is r and s, 32 bytes each.</summary>
    public ISignatureUnion Sign(TpmHandle keyHandle, byte[] digest, ISigSchemeUnion inScheme, TkHashcheck validation)
    {
        var entity = Find(keyHandle);
        if (entity.Public.parameters is not EccParms parms) throw new TpmException("Key");
        if (!entity.Public.objectAttributes.HasFlag(ObjectAttr.Sign)) throw new TpmException("Attributes");
        var scheme = inScheme as SchemeEcdsa ?? parms.scheme as SchemeEcdsa ?? throw new TpmException("Scheme");
        if (digest?.Length != 32) throw new TpmException("Size");
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportPkcs8PrivateKey(entity.Pkcs8, out _);
        var rs = ecdsa.SignHash(digest, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        return new SignatureEcdsa { hash = scheme.hashAlg, signatureR = rs[..32], signatureS = rs[32..] };
    }

    public byte[] RsaEncrypt(TpmHandle keyHandle, byte[] message, IAsymSchemeUnion inScheme, byte[] label)
        => Rsa(keyHandle, message, inScheme, label, decrypt: false);

    public byte[] RsaDecrypt(TpmHandle keyHandle, byte[] cipherText, IAsymSchemeUnion inScheme, byte[] label)
        => Rsa(keyHandle, cipherText, inScheme, label, decrypt: true);

    /// <summary>
    /// Cap.Handles lists the handles of the range that property falls in, from property upward;
    /// Cap.TpmProperties gives Pt.HrPersistent (slots in use) and Pt.HrPersistentAvail (slots free)
    /// from property upward. Returns 1 when more entries follow than propertyCount allowed.
    /// </summary>
    public byte GetCapability(Cap capability, uint property, uint propertyCount, out ICapabilitiesUnion capabilityData)
    {
        var count = (int)Math.Min(propertyCount, int.MaxValue);
        lock (Sync)
        {
            switch (capability)
            {
                case Cap.Handles:
                    var handles = Persistent.Keys.Concat(_transient.Keys)
                        .Where(h => h >> 24 == property >> 24 && h >= property).Order().ToArray();
                    capabilityData = new HandleArray { handle = [.. handles.Take(count).Select(h => new TpmHandle(h))] };
                    return (byte)(handles.Length > count ? 1 : 0);
                case Cap.TpmProperties:
                    TaggedProperty[] props =
                    [
                        new() { property = Pt.HrPersistent, value = (uint)Persistent.Count },
                        new() { property = Pt.HrPersistentAvail, value = (uint)(PersistentSlots - Persistent.Count) }
                    ];
                    props = [.. props.Where(p => (uint)p.property >= property)];
                    capabilityData = new TaggedTpmPropertyArray { tpmProperty = [.. props.Take(count)] };
                    return (byte)(props.Length > count ? 1 : 0);
                default:
                    throw new TpmException("Value");
            }
        }
    }

    /// <summary>
    /// Copies a transient object to persistentHandle (owner range only). Given a persistent
    /// objectHandle (the same as persistentHandle), removes it instead.
    /// </summary>
    public void EvictControl(TpmHandle auth, TpmHandle objectHandle, TpmHandle persistentHandle)
    {
        if (auth?.handle != (uint)TpmRh.Owner) throw new TpmException("Hierarchy");
        var target = persistentHandle?.handle ?? 0;
        lock (Sync)
        {
            if (objectHandle?.handle is >= (uint)TpmHc.PersistentFirst and <= (uint)TpmHc.PersistentLast)
            {
                if (objectHandle.handle != target) throw new TpmException("Handle");
                if (!Persistent.Remove(target)) throw new TpmException("Handle");
                return;
            }
            if (!_transient.TryGetValue(objectHandle?.handle ?? 0, out var entity)) throw new TpmException("Handle");
            if (target is < (uint)TpmHc.PersistentFirst or >= (uint)TpmHc.PlatformPersistent) throw new TpmException("Range");
            if (Persistent.ContainsKey(target)) throw new TpmException("NvDefined");
            if (Persistent.Count >= PersistentSlots) throw new TpmException("NvSpace");
            Persistent[target] = entity;
        }
    }

    public TpmPublic ReadPublic(TpmHandle keyHandle, out byte[] name, out byte[] qualifiedName)
    {
        var entity = Find(keyHandle);
        (name, qualifiedName) = (entity.Public.GetName(), entity.QualifiedName);
        return entity.Public;
    }

    /// <summary>Flushes a transient handle; false (no exception) when it is not one of this Tpm2's.</summary>
    public bool SafeFlushContext(TpmHandle handle)
    {
        lock (Sync) return handle != null && _transient.Remove(handle.handle);
    }

    public void Dispose()
    {
        lock (Sync) _transient.Clear();
        _device = null;
    }

    private TpmHandle Add(Entity entity)
    {
        lock (Sync)
        {
            while (_transient.ContainsKey(_nextHandle)) _nextHandle = _nextHandle == 0x80FFFFFF ? TransientFirst : _nextHandle + 1;
            _transient[_nextHandle] = entity;
            return new TpmHandle(_nextHandle);
        }
    }

    private Entity Find(TpmHandle handle)
    {
        lock (Sync)
            if (handle != null && (_transient.TryGetValue(handle.handle, out var e) || Persistent.TryGetValue(handle.handle, out e)))
                return e;
        throw new TpmException("Handle");
    }

    /// <summary>A parent must be a storage key: restricted and for decryption.</summary>
    private Entity Parent(TpmHandle handle)
    {
        var parent = Find(handle);
        const ObjectAttr storage = ObjectAttr.Restricted | ObjectAttr.Decrypt;
        return (parent.Public.objectAttributes & storage) == storage ? parent : throw new TpmException("Type");
    }

    private static byte[] NewKey(TpmPublic template)
    {
        if (template?.nameAlg != TpmAlgId.Sha256) throw new TpmException("Hash");
        switch (template.parameters)
        {
            case EccParms { curveID: EccCurve.NistP256 }:
                using (var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256)) return ecdsa.ExportPkcs8PrivateKey();
            case RsaParms { keyBits: 2048, exponent: 0 or 65537 }:
                using (var rsa = RSA.Create(2048)) return rsa.ExportPkcs8PrivateKey();
            default:
                throw new TpmException("Value");
        }
    }

    /// <summary>The object for a template and private key: public area with its unique part filled
    /// in, and qualified name nameAlg || SHA-256(parent's qualified name || Name).</summary>
    private static Entity Build(TpmPublic template, byte[] pkcs8, byte[] parentQn)
    {
        IPublicIdUnion unique;
        if (template.parameters is EccParms)
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportPkcs8PrivateKey(pkcs8, out _);
            var q = ecdsa.ExportParameters(false).Q;
            unique = new EccPoint { x = q.X, y = q.Y };
        }
        else
        {
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(pkcs8, out _);
            unique = new Tpm2bPublicKeyRsa { buffer = rsa.ExportParameters(false).Modulus };
        }
        var pub = new TpmPublic(template.nameAlg, template.objectAttributes, template.authPolicy, template.parameters, unique);
        byte[] qn = [.. new Wire().U16((ushort)pub.nameAlg).ToArray(), .. SHA256.HashData([.. parentQn, .. pub.GetName()])];
        return new Entity(pub, pkcs8, qn);
    }

    private byte[] Rsa(TpmHandle keyHandle, byte[] data, IAsymSchemeUnion inScheme, byte[] label, bool decrypt)
    {
        var entity = Find(keyHandle);
        if (entity.Public.parameters is not RsaParms parms) throw new TpmException("Key");
        if (decrypt && (entity.Public.objectAttributes & (ObjectAttr.Decrypt | ObjectAttr.Restricted)) != ObjectAttr.Decrypt)
            throw new TpmException("Attributes");
        if (label?.Length > 0) throw new NotSupportedException("OAEP labels are not supported by this stand-in");
        var oaep = inScheme as SchemeOaep ?? parms.scheme as SchemeOaep ?? throw new TpmException("Scheme");
        if (oaep.hashAlg != TpmAlgId.Sha256) throw new TpmException("Hash");
        using var rsa = RSA.Create();
        rsa.ImportPkcs8PrivateKey(entity.Pkcs8, out _);
        try { return decrypt ? rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA256) : rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA256); }
        catch (CryptographicException) { throw new TpmException("Value"); }
    }
}
