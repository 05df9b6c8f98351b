/*
 * Holds the remediation slice of app state, filled by ActionRequiredAction and reset by
 * ClearRemediationStateAction.
 */
using System.Collections.Generic;
using ObmeLia.Remediation.RemediationEntities;

namespace LanteLor.State
{
	public class RemediationState
	{
		public IList<RemediationEntity> Failures { get; set; }
		public string HelpdeskText { get; set; }
		public string RequiredVersion { get; set; }
		public Dictionary<RemediationEntity, string> RemediationMessages { get; set; }
	}
}
