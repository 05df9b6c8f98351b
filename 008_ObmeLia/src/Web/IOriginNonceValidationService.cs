using System;
using System.Threading.Tasks;

namespace ObmeLia.Web;

/// <summary>
/// Validates an origin nonce JWT against Valnovan's Check Origin Nonce API
/// </summary>
public interface IOriginNonceValidationService
{
    /// <summary>
    /// consume chooses whether validation also uses up the nonce.
    /// </summary>
    Task<bool> ValidateNonceAgainstRemoteAsync(string originNonce, Guid transactionId, Uri validateUrl, bool consume);
}
