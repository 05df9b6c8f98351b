/*
 * Decodes CMS-signed bytes and returns the first signer's certificate or the embedded certificate
 * collection, optionally verifying first.
 */
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace ObmeLia.Utilities.Services.Certificates
{
	/// <summary>
	/// Signed CMS Service Class
	/// </summary>
	public class SignedCmsService : ISignedCmsService
	{
		/// <summary>
		/// Digitalsignaturen prüfen und Zertifikat in der Datei ermitteln
		/// </summary>
		public X509Certificate2 ExtractCertFromSignedCms(byte[] vData, bool checkSignatureValidity = true)
		{
			SignedCms cms = new SignedCms();
			cms.Decode(vData);

			if (checkSignatureValidity)
			{
				unchecked
				{
					// With false, both the signature and the signer certificates are validated,
					// and a failure throws a CryptographicException.
					cms.CheckSignature(false);
				}
			}

			if (cms.SignerInfos.Count > 0)
			{
				return cms.SignerInfos[0].Certificate;
			}

			// Data with no signer yields null.
			return null;
		}

		public X509Certificate2Collection ExtractCertChainFromSignedCms(byte[] vData, bool checkSignatureValidity = true)
		{
			SignedCms cms = new SignedCms();
			cms.Decode(vData);

			if (checkSignatureValidity)
			{
				unchecked
				{
					cms.CheckSignature(false);
				}
			}

			if (cms.SignerInfos.Count > 0)
			{
				// A single embedded certificate gives null, not a one-item collection.
				if (cms.Certificates.Count > 1)
				{
					return cms.Certificates;
				}
			}

			return null;
		}
	}
}
