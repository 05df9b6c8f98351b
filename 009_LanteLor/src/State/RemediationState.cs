using static ObmeLia.Remediation.RemediationEntities;
using System.Collections.Generic;

namespace LanteLor.State
{
    /// <summary>
    /// State relating to remediation
    /// </summary>
    public class RemediationState
    {
        /// <summary>
        /// The state and ActionRequiredAction hold the same four values, so a reducer can copy each
        /// one straight across; the shown code checks none of them for null.
        /// </summary>
        private IList<RemediationEntity> _failures;
        /// <summary>
        /// Gets or sets the failures
        /// </summary>
        public IList<RemediationEntity> Failures
        {
            get { return _failures; }
            set { _failures = value; }
        }

        private string _helpdeskText;
        /// <summary>
        /// Gets or sets the helpdesk text
        /// </summary>
        public string HelpdeskText
        {
            get { return _helpdeskText; }
            set { _helpdeskText = value; }
        }
        
        private string _requiredVersion;
        /// <summary>
        /// Gets or sets the required version
        /// </summary>
        public string RequiredVersion
        {
            get { return _requiredVersion; }
            set { _requiredVersion = value; }
        }

        /// <summary>
        /// Each value is looked up by the entity itself, so a message is found only when the key
        /// matches an entry in Failures under RemediationEntity's own equality.
        /// </summary>
        private Dictionary<RemediationEntity, string> _remediationMessages;
        /// <summary>
        /// Gets or sets the messages for each failed entity
        /// </summary>
        public Dictionary<RemediationEntity, string> RemediationMessages
        {
            // This hands out the live dictionary rather than a copy, so a caller that changes it
            // also changes the stored state.
            get { return _remediationMessages; }
            set { _remediationMessages = value; }
        }
    }
}
