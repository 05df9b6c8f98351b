namespace LanteLor.Resources {
    public partial class LocalizationResources {

        public static string Remediation_Instr_Updates_Items_Click_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_Items_Click_Text", resourceCulture);
            }
        }
        
        public static string Remediation_Instr_Updates_Items_Link {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_Items_Link", resourceCulture);
            }
        }
        
        public static string Remediation_Instr_Updates_Items_RefreshBrowser_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_Items_RefreshBrowser_Text", resourceCulture);
            }
        }
        
        public static string Remediation_Instr_Updates_NavText {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_NavText", resourceCulture);
            }
        }
        
        public static string Remediation_Instr_Updates_Title {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_Title", resourceCulture);
            }
        }
        
        public static string RemediationOverview_RequiredVersion {
            get {
                return ResourceManager.GetString("RemediationOverview_RequiredVersion", resourceCulture);
            }
        }
        
        public static string RemediationOverview_YourVersion {
            get {
                return ResourceManager.GetString("RemediationOverview_YourVersion", resourceCulture);
            }
        }
        
        public static string SystemTrayMenu_Quit {
            get {
                return ResourceManager.GetString("SystemTrayMenu_Quit", resourceCulture);
            }
        }
        
        public static string SystemTrayMenu_Show {
            get {
                return ResourceManager.GetString("SystemTrayMenu_Show", resourceCulture);
            }
        }
    }
}
