namespace LanteLor.Resources {
    public partial class LocalizationResources {
        
        public static string CalriLia_Alert_Error_CertificateError_Title {
            get {
                return ResourceManager.GetString("CalriLia_Alert_Error_CertificateError_Title", resourceCulture);
            }
        }
        
        public static string CalriLia_Alert_Error_GetRelayFailed_Description {
            get {
                return ResourceManager.GetString("CalriLia_Alert_Error_GetRelayFailed_Description", resourceCulture);
            }
        }
        
        public static string CalriLia_Alert_Error_GetRelayFailed_Title {
            get {
                return ResourceManager.GetString("CalriLia_Alert_Error_GetRelayFailed_Title", resourceCulture);
            }
        }
        
        public static string CalriLia_Alert_Error_UpstreamHostRefusedConnection_Description {
            get {
                return ResourceManager.GetString("CalriLia_Alert_Error_UpstreamHostRefusedConnection_Description", resourceCulture);
            }
        }
        
        public static string CalriLia_Alert_Error_UpstreamHostRefusedConnection_Title {
            get {
                return ResourceManager.GetString("CalriLia_Alert_Error_UpstreamHostRefusedConnection_Title", resourceCulture);
            }
        }
        
        public static string CalriLia_Alert_OK {
            get {
                return ResourceManager.GetString("CalriLia_Alert_OK", resourceCulture);
            }
        }
        
        public static string CalriLia_Home_GetStarted {
            get {
                return ResourceManager.GetString("CalriLia_Home_GetStarted", resourceCulture);
            }
        }
        
        public static string CalriLia_Home_WelcomeMessage {
            get {
                return ResourceManager.GetString("CalriLia_Home_WelcomeMessage", resourceCulture);
            }
        }
        
        public static string CalriLia_Home_WelcomeTitle {
            get {
                return ResourceManager.GetString("CalriLia_Home_WelcomeTitle", resourceCulture);
            }
        }
        
        public static string CalriLia_Register_AddHostname {
            get {
                return ResourceManager.GetString("CalriLia_Register_AddHostname", resourceCulture);
            }
        }
        
        public static string CalriLia_Register_HostnameDescription {
            get {
                return ResourceManager.GetString("CalriLia_Register_HostnameDescription", resourceCulture);
            }
        }
        
        public static string CalriLia_Register_HostnameFieldLabel {
            get {
                return ResourceManager.GetString("CalriLia_Register_HostnameFieldLabel", resourceCulture);
            }
        }
        
        public static string CalriLia_Register_HostnameFieldPlaceholder {
            get {
                return ResourceManager.GetString("CalriLia_Register_HostnameFieldPlaceholder", resourceCulture);
            }
        }
        
        public static string CalriLia_Register_HostnameTitle {
            get {
                return ResourceManager.GetString("CalriLia_Register_HostnameTitle", resourceCulture);
            }
        }
        
        public static string CalriLia_RegisteredServers_ConfiguredHostnameTitle {
            get {
                return ResourceManager.GetString("CalriLia_RegisteredServers_ConfiguredHostnameTitle", resourceCulture);
            }
        }
        
        public static string CalriLia_Title {
            get {
                return ResourceManager.GetString("CalriLia_Title", resourceCulture);
            }
        }
        
        public static string ErrorBanner_CommunicationError_Body {
            get {
                return ResourceManager.GetString("ErrorBanner_CommunicationError_Body", resourceCulture);
            }
        }
        
        public static string ErrorBanner_CommunicationError_Header {
            get {
                return ResourceManager.GetString("ErrorBanner_CommunicationError_Header", resourceCulture);
            }
        }
        
        public static string ErrorBanner_CommunicationError_Link_Text {
            get {
                return ResourceManager.GetString("ErrorBanner_CommunicationError_Link_Text", resourceCulture);
            }
        }
        
        public static string ErrorReportingOptOut_ContinueButtonText {
            get {
                return ResourceManager.GetString("ErrorReportingOptOut_ContinueButtonText", resourceCulture);
            }
        }
        
        public static string ErrorReportingOptOut_DescriptionText {
            get {
                return ResourceManager.GetString("ErrorReportingOptOut_DescriptionText", resourceCulture);
            }
        }
        
        public static string ErrorReportingOptOut_PrivacyPolicyLinkText {
            get {
                return ResourceManager.GetString("ErrorReportingOptOut_PrivacyPolicyLinkText", resourceCulture);
            }
        }
        
        public static string ErrorReportingOptOut_TitleText {
            get {
                return ResourceManager.GetString("ErrorReportingOptOut_TitleText", resourceCulture);
            }
        }
        
        public static string ErrorReportingOptOut_TurnOffButtonText {
            get {
                return ResourceManager.GetString("ErrorReportingOptOut_TurnOffButtonText", resourceCulture);
            }
        }
        
        public static string FlyoutMenu_CalriLia {
            get {
                return ResourceManager.GetString("FlyoutMenu_CalriLia", resourceCulture);
            }
        }
        
        public static string FlyoutMenu_Home {
            get {
                return ResourceManager.GetString("FlyoutMenu_Home", resourceCulture);
            }
        }
    }
}
