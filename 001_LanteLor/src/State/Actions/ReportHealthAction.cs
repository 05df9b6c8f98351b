/*
 * Redux action that carries only a transaction id string.
 */
using Redux;

namespace LanteLor.State.Actions
{
	public class ReportHealthAction : IAction
	{
		public string TransactionId { get; private set; }
		public ReportHealthAction(string txid)
		{
			TransactionId = txid;
		}
	}
}
