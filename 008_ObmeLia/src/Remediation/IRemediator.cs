/*
 * Applies a remediation action to a single RemediationEntity, returning nothing.
 */
using static ObmeLia.Remediation.RemediationEntities;

namespace ObmeLia.Remediation
{
    public interface IRemediator
    {
        void RemediateEntity(RemediationEntity entity);
    }
}
