/*
 * Common member of every RPC reply here: the error text that is set when a request fails.
 */
namespace ObmeLia.Communication.Rpc.Messages
{
    public interface IRpcResponse
    {
        string ErrorMessage { get; set; }
    }
}
