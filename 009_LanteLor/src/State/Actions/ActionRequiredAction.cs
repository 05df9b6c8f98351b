using static ObmeLia.Remediation.RemediationEntities;
using Redux;
using System.Collections.Generic;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that user remediation is required
    /// </summary>
    public class ActionRequiredAction : IAction
    {
        /// <summary>
        /// These four fields line up one to one with RemediationState, so a reducer can copy them
        /// across without any conversion.
        /// </summary>
        private IList<RemediationEntity> _failures;
        /// <summary>
        /// Gets remediation entities which failed
        /// </summary>
        public IList<RemediationEntity> Failures
        {
            get { return _failures; }
            private set { _failures = value; }
        }

        /// <summary>
        /// This holds HTML, so whoever displays it decides how it is rendered or escaped.
        /// </summary>
        private string _helpdeskText;
        /// <summary>
        /// Gets the HTML representation of the helpdesk text associated with the failure
        /// </summary>
        public string HelpdeskText
        {
            get { return _helpdeskText; }
            private set { _helpdeskText = value; }
        }

        /// <summary>
        /// This may be null or empty when no version applies, as the "if applicable" in the summary
        /// says.
        /// </summary>
        private string _requiredVersion;
        /// <summary>
        /// Gets the required version, if applicable
        /// </summary>
        public string RequiredVersion
        {
            get { return _requiredVersion; }
            private set { _requiredVersion = value; }
        }

        /// <summary>
        /// The keys are expected to be entries from Failures, but the constructor does not check
        /// that they match.
        /// </summary>
        private Dictionary<RemediationEntity, string> _remediationMessages;
        /// <summary>
        /// Gets the messages associated with failed entities
        /// </summary>
        public Dictionary<RemediationEntity, string> RemediationMessages
        {
            get { return _remediationMessages; }
            private set { _remediationMessages = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="failures">A list of failed entities</param>
        /// <param name="helpdeskText">HTML representation of the helpdesk text</param>
        /// <param name="requiredVersion">Required version (if applicable)</param>
        /// <param name="remediationMessages">Messages associated with failed entities</param>
        public ActionRequiredAction(IList<RemediationEntity> failures, string helpdeskText, string requiredVersion, Dictionary<RemediationEntity, string> remediationMessages)
        {
            // The list and the dictionary are stored by reference, so a caller that changes them
            // after dispatch also changes what this action carries.
            Failures = failures;
            HelpdeskText = helpdeskText;
            RequiredVersion = requiredVersion;
            RemediationMessages = remediationMessages;
        }
    }
}
