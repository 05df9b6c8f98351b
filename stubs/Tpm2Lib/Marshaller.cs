// Stand-in for the Tpm2Lib (Microsoft.TSS) TPM library, used because the package is not served and
// the TPM is a device. TpmPublic is written in the TPMT_PUBLIC layout of the TPM 2.0 specification
// (big-endian, sized buffers). TpmPrivate holds the key's PKCS#8 bytes unwrapped: a real TPM
// encrypts them under the parent key, and this software stand-in does not.
using System.Security.Cryptography;

namespace Tpm2Lib;

public class TpmPublic
{
    public TpmAlgId nameAlg;
    public ObjectAttr objectAttributes;
    public byte[] authPolicy;
    public IPublicParmsUnion parameters;
    public IPublicIdUnion unique;

    public TpmPublic(TpmAlgId nameAlg, ObjectAttr objectAttributes, byte[] authPolicy,
        IPublicParmsUnion parameters, IPublicIdUnion unique)
        => (this.nameAlg, this.objectAttributes, this.authPolicy, this.parameters, this.unique)
            = (nameAlg, objectAttributes, authPolicy ?? [], parameters, unique);

    public byte[] GetTpmRepresentation() => Marshaller.Write(this);

    /// <summary>The object's Name: nameAlg followed by the digest of the public area.</summary>
    internal byte[] GetName() => [.. new Wire().U16((ushort)nameAlg).ToArray(), .. SHA256.HashData(GetTpmRepresentation())];
}

public class TpmPrivate
{
    public byte[] buffer = [];
    public byte[] GetTpmRepresentation() => new Wire().B2(buffer).ToArray();
}

public static class Marshaller
{
    public static T FromTpmRepresentation<T>(byte[] bytes)
    {
        var w = new Wire(bytes);
        // Only TpmPrivate and TpmPublic are read in this stub, and any other type throws. Tpm2Lib
        // reads any TPM structure.
        object result = typeof(T) == typeof(TpmPrivate) ? new TpmPrivate { buffer = w.RB2() }
            : typeof(T) == typeof(TpmPublic) ? ReadPublic(w)
            : throw new NotSupportedException($"{typeof(T).Name} is not marshalled by this stand-in");
        return (T)result;
    }

    internal static byte[] Write(TpmPublic p)
    {
        var w = new Wire().U16((ushort)(p.parameters is RsaParms ? TpmAlgId.Rsa : TpmAlgId.Ecc))
            .U16((ushort)p.nameAlg).U32((uint)p.objectAttributes).B2(p.authPolicy);
        switch (p.parameters)
        {
            case EccParms e:
                // The KDF is always written as null here, whatever the parameters hold. Tpm2Lib
                // writes the given KDF.
                WriteScheme(WriteSym(w, e.symmetric), e.scheme).U16((ushort)e.curveID).U16((ushort)TpmAlgId.Null);
                var point = p.unique as EccPoint ?? new EccPoint();
                return w.B2(point.x).B2(point.y).ToArray();
            case RsaParms r:
                WriteScheme(WriteSym(w, r.symmetric), r.scheme).U16(r.keyBits).U32(r.exponent);
                return w.B2((p.unique as Tpm2bPublicKeyRsa ?? new Tpm2bPublicKeyRsa()).buffer).ToArray();
            default:
                throw new TpmException("Type");
        }
    }

    private static TpmPublic ReadPublic(Wire w)
    {
        var type = (TpmAlgId)w.R16();
        var (nameAlg, attrs, policy) = ((TpmAlgId)w.R16(), (ObjectAttr)w.R32(), w.RB2());
        var symAlg = (TpmAlgId)w.R16();
        var sym = symAlg == TpmAlgId.Null ? new SymDefObject() : new SymDefObject(symAlg, w.R16(), (TpmAlgId)w.R16());
        IAsymSchemeUnion scheme = (TpmAlgId)w.R16() switch
        {
            TpmAlgId.Null => new NullAsymScheme(),
            TpmAlgId.Ecdsa => new SchemeEcdsa((TpmAlgId)w.R16()),
            TpmAlgId.Oaep => new SchemeOaep((TpmAlgId)w.R16()),
            _ => throw new TpmException("Scheme")
        };
        return type switch
        {
            TpmAlgId.Ecc => new TpmPublic(nameAlg, attrs, policy,
                new EccParms(sym, scheme, (EccCurve)w.R16(), w.R16() == (ushort)TpmAlgId.Null ? new NullKdfScheme() : throw new TpmException("Kdf")),
                new EccPoint { x = w.RB2(), y = w.RB2() }),
            TpmAlgId.Rsa => new TpmPublic(nameAlg, attrs, policy,
                new RsaParms(sym, scheme, w.R16(), w.R32()), new Tpm2bPublicKeyRsa { buffer = w.RB2() }),
            _ => throw new TpmException("Type")
        };
    }

    private static Wire WriteSym(Wire w, SymDefObject s) => s == null || s.algorithm == TpmAlgId.Null
        ? w.U16((ushort)TpmAlgId.Null) : w.U16((ushort)s.algorithm).U16(s.keyBits).U16((ushort)s.mode);

    private static Wire WriteScheme(Wire w, IAsymSchemeUnion s) => s switch
    {
        SchemeEcdsa e => w.U16((ushort)TpmAlgId.Ecdsa).U16((ushort)e.hashAlg),
        SchemeOaep o => w.U16((ushort)TpmAlgId.Oaep).U16((ushort)o.hashAlg),
        _ => w.U16((ushort)TpmAlgId.Null)
    };
}

/// <summary>Big-endian writer and reader of the TPM wire form.</summary>
internal sealed class Wire
{
    private readonly List<byte> _out = [];
    private readonly byte[] _in;
    private int _pos;

    public Wire() { }
    public Wire(byte[] input) => _in = input ?? [];

    public Wire U16(ushort v) { _out.Add((byte)(v >> 8)); _out.Add((byte)v); return this; }
    public Wire U32(uint v) => U16((ushort)(v >> 16)).U16((ushort)v);
    public Wire B2(byte[] b) { U16((ushort)(b ?? []).Length); _out.AddRange(b ?? []); return this; }
    public byte[] ToArray() => [.. _out];

    public ushort R16() { var b = Take(2); return (ushort)(b[0] << 8 | b[1]); }
    public uint R32() => (uint)R16() << 16 | R16();
    public byte[] RB2() => Take(R16());

    private byte[] Take(int n)
    {
        if (_pos + n > _in.Length) throw new TpmException("Insufficient");
        _pos += n;
        return _in[(_pos - n).._pos];
    }
}
