// Stand-in for the Tpm2Lib (Microsoft.TSS) TPM library, used because the package is not served and
// the TPM is a device. Only the members this project calls are here. Numeric values are the ones
// the TPM 2.0 specification gives.
namespace Tpm2Lib;

public enum TpmAlgId : ushort
{
    Rsa = 0x0001, Aes = 0x0006, Sha256 = 0x000B, Null = 0x0010,
    Oaep = 0x0017, Ecdsa = 0x0018, Ecc = 0x0023, Cfb = 0x0043
}

public enum EccCurve : ushort { NistP256 = 0x0003 }

[Flags]
public enum ObjectAttr : uint
{
    FixedTPM = 0x2, FixedParent = 0x10, SensitiveDataOrigin = 0x20, UserWithAuth = 0x40,
    Restricted = 0x10000, Decrypt = 0x20000, Sign = 0x40000, SignEncrypt = 0x40000
}

public enum TpmRh : uint { Owner = 0x40000001, Null = 0x40000007 }

public enum TpmHc : uint { PersistentFirst = 0x81000000, PlatformPersistent = 0x81800000, PersistentLast = 0x81FFFFFF }

public enum Cap : uint { Handles = 0x1, TpmProperties = 0x6 }

public enum Pt : uint { HrPersistent = 0x204, HrPersistentAvail = 0x205 }

public class TpmHandle
{
    public uint handle;
    public TpmHandle(uint handle) => this.handle = handle;
    public static TpmHandle RhOwner => new((uint)TpmRh.Owner);
    public static implicit operator TpmHandle(TpmRh rh) => new((uint)rh);
}

/// <summary>A failed TPM command. ErrorString names the response code, e.g. "Handle".</summary>
public class TpmException : Exception
{
    public string ErrorString { get; }
    public TpmException(string errorString) : base($"TPM error: {errorString}") => ErrorString = errorString;
}

public class AuthValue { public byte[] AuthVal = []; }

public class SensitiveCreate
{
    public AuthValue userAuth;
    public byte[] data;
    public SensitiveCreate(AuthValue userAuth, byte[] data) => (this.userAuth, this.data) = (userAuth, data);
}

public class PcrSelection { }
public class CreationData { }
public class TkCreation { }
public class TkHashcheck { }

public static class TpmHashCheck
{
    /// <summary>The empty ticket, for digests that the TPM did not produce itself.</summary>
    public static TkHashcheck Null() => new();
}

public class TpmHash
{
    public TpmAlgId HashAlg;
    public byte[] digest;
    public static TpmHash FromData(TpmAlgId alg, byte[] data) => alg == TpmAlgId.Sha256
        ? new TpmHash { HashAlg = alg, digest = System.Security.Cryptography.SHA256.HashData(data ?? []) }
        : throw new TpmException("Hash");
    public static implicit operator byte[](TpmHash h) => h?.digest;
}

public interface ISigSchemeUnion { }
public interface IAsymSchemeUnion { }
public interface ISignatureUnion { }
public interface IPublicParmsUnion { }
public interface IPublicIdUnion { }
public interface ICapabilitiesUnion { }

public class SymDefObject
{
    public TpmAlgId algorithm = TpmAlgId.Null, mode = TpmAlgId.Null;
    public ushort keyBits;
    public SymDefObject() { }
    public SymDefObject(TpmAlgId algorithm, ushort keyBits, TpmAlgId mode)
        => (this.algorithm, this.keyBits, this.mode) = (algorithm, keyBits, mode);
}

public class SchemeEcdsa : ISigSchemeUnion, IAsymSchemeUnion
{
    public TpmAlgId hashAlg;
    public SchemeEcdsa(TpmAlgId hashAlg) => this.hashAlg = hashAlg;
}

public class SchemeOaep : IAsymSchemeUnion
{
    public TpmAlgId hashAlg;
    public SchemeOaep(TpmAlgId hashAlg) => this.hashAlg = hashAlg;
}

public class NullAsymScheme : IAsymSchemeUnion { }
public class NullKdfScheme { }

public class EccParms : IPublicParmsUnion
{
    public SymDefObject symmetric;
    public IAsymSchemeUnion scheme;
    public EccCurve curveID;
    public NullKdfScheme kdf;
    public EccParms(SymDefObject symmetric, IAsymSchemeUnion scheme, EccCurve curveID, NullKdfScheme kdf)
        => (this.symmetric, this.scheme, this.curveID, this.kdf) = (symmetric, scheme, curveID, kdf);
}

public class RsaParms : IPublicParmsUnion
{
    public SymDefObject symmetric;
    public IAsymSchemeUnion scheme;
    public ushort keyBits;
    public uint exponent;
    public RsaParms(SymDefObject symmetric, IAsymSchemeUnion scheme, ushort keyBits, uint exponent)
        => (this.symmetric, this.scheme, this.keyBits, this.exponent) = (symmetric, scheme, keyBits, exponent);
}

/// <summary>Public point of an ECC key: big-endian coordinates, 32 bytes each for P-256.</summary>
public class EccPoint : IPublicIdUnion { public byte[] x = [], y = []; }

/// <summary>Public modulus of an RSA key, big-endian.</summary>
public class Tpm2bPublicKeyRsa : IPublicIdUnion { public byte[] buffer = []; }

/// <summary>An ECDSA signature: r and s as big-endian integers, 32 bytes each for P-256.</summary>
public class SignatureEcdsa : ISignatureUnion
{
    public TpmAlgId hash;
    public byte[] signatureR, signatureS;
}

public class HandleArray : ICapabilitiesUnion { public TpmHandle[] handle = []; }
public class TaggedTpmPropertyArray : ICapabilitiesUnion { public TaggedProperty[] tpmProperty = []; }

public class TaggedProperty
{
    public Pt property;
    public uint value;
}
