using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that the results of the health check should be reported to the device insights service
    /// </summary>
    public class ReportHealthAction : IAction
    {
        /// <summary>
        /// This is stored as given, with no check for null or empty, so the code that handles the
        /// report has to deal with a missing ID.
        /// </summary>
        private string _txid;
        /// <summary>
        /// Gets transaction ID associated with this report
        /// </summary>
        public string TransactionId
        {
            get { return _txid; }
            private set { _txid = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="txid">The transaction ID of the health check approval transaction</param>
        public ReportHealthAction(string txid)
        {
            TransactionId = txid;
        }
    }
}
