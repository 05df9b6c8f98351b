/*
 * Turns a remediation category into an action for the user by opening the matching Windows
 * settings page or Control Panel item through the injected process service. RemediateEntity is the
 * single entry point: it switches on the category and calls one private helper, and each helper
 * makes exactly one call on the service.
 */
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Remediation
{
    public class Remediator : IRemediator
    {
        /// <summary>
        /// Protected so subclasses can reach the same service; every helper relies on the instance
        /// the constructor stores as given.
        /// </summary>
        protected IProcessService processService;

        public Remediator(IProcessService processService)
        {
            this.processService = processService;
        }

        public void RemediateEntity(RemediationEntities.RemediationEntity entity)
        {
            switch (entity)
            {
                case RemediationEntities.RemediationEntity.Updates:
                    RemediateUpdatesThroughSettings();
                    break;
                case RemediationEntities.RemediationEntity.Firewall:
                    RemediateFirewallThroughSettings();
                    break;
                case RemediationEntities.RemediationEntity.WindowsHelloNotEnrolled:
                    RemediateWindowsHelloNotEnrolledThroughSignInOptions();
                    break;
                case RemediationEntities.RemediationEntity.Encryption:
                    RemediateEncryptionThroughSettings();
                    break;
                case RemediationEntities.RemediationEntity.Password:
                    RemediatePasswordThroughSettings();
                    break;
                // These categories, Unknown and any unnamed value open nothing, so the call just
                // returns for them.
                case RemediationEntities.RemediationEntity.EncryptionUnsupported:
                case RemediationEntities.RemediationEntity.SecurityAgents:
                default:
                    break;
            }
        }

        private void RemediateFirewallThroughSettings()
        {
            // Control Panel items are addressed by canonical names, while the updates and sign-in
            // pages are opened as ms-settings: URIs.
            processService.StartProcessViaControlPanel("Microsoft.WindowsFirewall");
        }

        private void RemediateUpdatesThroughSettings()
        {
            processService.StartUriProcess("ms-settings:windowsupdate");
        }

        private void RemediateWindowsHelloNotEnrolledThroughSignInOptions()
        {
            processService.StartUriProcess("ms-settings:signinoptions");
        }

        private void RemediateEncryptionThroughSettings()
        {
            processService.StartProcessViaControlPanel("Microsoft.BitLockerDriveEncryption");
        }

        /// <summary>
        /// Password and Windows Hello enrolment both lead to the same sign-in options page.
        /// </summary>
        private void RemediatePasswordThroughSettings()
        {
            processService.StartUriProcess("ms-settings:signinoptions");
        }

        /// <summary>
        /// Numbered from 0, so Success is 0, RebootRequired 1 and Error 2; reordering the members
        /// changes those numbers.
        /// </summary>
        public enum RemediationExitCode
        {
            Success = 0,
            RebootRequired,
            Error,
        }
    }
}
