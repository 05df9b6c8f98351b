namespace LanteLor.Resources {
    public partial class LocalizationResources {

        public static string Remediation_Instr_EncryptionUnsupported_HelpText {
            get {
                return ResourceManager.GetString("Remediation_Instr_EncryptionUnsupported_HelpText", resourceCulture);
            }
        }

        public static string Remediation_Instr_EncryptionUnsupported_NavText {
            get {
                return ResourceManager.GetString("Remediation_Instr_EncryptionUnsupported_NavText", resourceCulture);
            }
        }

        public static string Remediation_Instr_EncryptionUnsupported_Title {
            get {
                return ResourceManager.GetString("Remediation_Instr_EncryptionUnsupported_Title", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_Description {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_Description", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_HelpText {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_HelpText", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_Items_Link {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_Items_Link", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_Items_On_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_Items_On_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_Items_OnOff_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_Items_OnOff_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_NavText {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_NavText", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_RefreshBrowser_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_RefreshBrowser_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_Firewall_Title {
            get {
                return ResourceManager.GetString("Remediation_Instr_Firewall_Title", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_Description {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_Description", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_HelpText {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_HelpText", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_Items_ChangeButton_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_Items_ChangeButton_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_Items_Link {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_Items_Link", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_Items_RefreshBrowser_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_Items_RefreshBrowser_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_Items_ScrollDown_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_Items_ScrollDown_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_NavText {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_NavText", resourceCulture);
            }
        }

        public static string Remediation_Instr_Password_Title {
            get {
                return ResourceManager.GetString("Remediation_Instr_Password_Title", resourceCulture);
            }
        }

        public static string Remediation_Instr_SecurityAgent_Description {
            get {
                return ResourceManager.GetString("Remediation_Instr_SecurityAgent_Description", resourceCulture);
            }
        }

        public static string Remediation_Instr_SecurityAgent_HelpText {
            get {
                return ResourceManager.GetString("Remediation_Instr_SecurityAgent_HelpText", resourceCulture);
            }
        }

        public static string Remediation_Instr_SecurityAgent_Items_ContactAdminstrator_Text {
            get {
                return ResourceManager.GetString("Remediation_Instr_SecurityAgent_Items_ContactAdminstrator_Text", resourceCulture);
            }
        }

        public static string Remediation_Instr_SecurityAgent_NavText {
            get {
                return ResourceManager.GetString("Remediation_Instr_SecurityAgent_NavText", resourceCulture);
            }
        }

        public static string Remediation_Instr_SecurityAgent_Title {
            get {
                return ResourceManager.GetString("Remediation_Instr_SecurityAgent_Title", resourceCulture);
            }
        }

        public static string Remediation_Instr_Updates_Description {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_Description", resourceCulture);
            }
        }

        public static string Remediation_Instr_Updates_HelpText {
            get {
                return ResourceManager.GetString("Remediation_Instr_Updates_HelpText", resourceCulture);
            }
        }
    }
}
