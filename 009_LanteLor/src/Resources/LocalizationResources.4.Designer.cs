namespace LanteLor.Resources {
    public partial class LocalizationResources {
        
        public static string FlyoutMenu_Preferences {
            get {
                return ResourceManager.GetString("FlyoutMenu_Preferences", resourceCulture);
            }
        }

        public static string FlyoutMenu_Quit {
            get {
                return ResourceManager.GetString("FlyoutMenu_Quit", resourceCulture);
            }
        }
        
        public static string HealthCheck_DataAccessStatement {
            get {
                return ResourceManager.GetString("HealthCheck_DataAccessStatement", resourceCulture);
            }
        }
        
        public static string HealthCheck_DescriptionStatement {
            get {
                return ResourceManager.GetString("HealthCheck_DescriptionStatement", resourceCulture);
            }
        }
        
        public static string HealthCheck_DescriptionStatement_ElveMex {
            get {
                return ResourceManager.GetString("HealthCheck_DescriptionStatement_ElveMex", resourceCulture);
            }
        }
        
        public static string HealthCheck_Home {
            get {
                return ResourceManager.GetString("HealthCheck_Home", resourceCulture);
            }
        }
        
        public static string HealthCheck_LoginSecuredBy {
            get {
                return ResourceManager.GetString("HealthCheck_LoginSecuredBy", resourceCulture);
            }
        }
        
        public static string HealthCheck_PerformingHealthCheck {
            get {
                return ResourceManager.GetString("HealthCheck_PerformingHealthCheck", resourceCulture);
            }
        }
        
        public static string HealthCheck_YourSystem {
            get {
                return ResourceManager.GetString("HealthCheck_YourSystem", resourceCulture);
            }
        }
        
        public static string HealthStatus_EncryptionCritical {
            get {
                return ResourceManager.GetString("HealthStatus_EncryptionCritical", resourceCulture);
            }
        }
        
        public static string HealthStatus_EncryptionOk {
            get {
                return ResourceManager.GetString("HealthStatus_EncryptionOk", resourceCulture);
            }
        }
        
        public static string HealthStatus_EncryptionUnsupportedCritical {
            get {
                return ResourceManager.GetString("HealthStatus_EncryptionUnsupportedCritical", resourceCulture);
            }
        }
        
        public static string HealthStatus_EncryptionUnsupportedOk {
            get {
                return ResourceManager.GetString("HealthStatus_EncryptionUnsupportedOk", resourceCulture);
            }
        }
        
        public static string HealthStatus_FirewallCritical {
            get {
                return ResourceManager.GetString("HealthStatus_FirewallCritical", resourceCulture);
            }
        }
        
        public static string HealthStatus_FirewallOk {
            get {
                return ResourceManager.GetString("HealthStatus_FirewallOk", resourceCulture);
            }
        }
        
        public static string HealthStatus_PasswordCritical {
            get {
                return ResourceManager.GetString("HealthStatus_PasswordCritical", resourceCulture);
            }
        }
        
        public static string HealthStatus_PasswordOk {
            get {
                return ResourceManager.GetString("HealthStatus_PasswordOk", resourceCulture);
            }
        }
        
        public static string HealthStatus_SecurityAgentsCritical {
            get {
                return ResourceManager.GetString("HealthStatus_SecurityAgentsCritical", resourceCulture);
            }
        }
        
        public static string HealthStatus_SecurityAgentsOk {
            get {
                return ResourceManager.GetString("HealthStatus_SecurityAgentsOk", resourceCulture);
            }
        }
        
        public static string HealthStatus_UpdatesCritical {
            get {
                return ResourceManager.GetString("HealthStatus_UpdatesCritical", resourceCulture);
            }
        }
        
        public static string HealthStatus_UpdatesOk {
            get {
                return ResourceManager.GetString("HealthStatus_UpdatesOk", resourceCulture);
            }
        }
        
        public static string Notification_Update_Caption {
            get {
                return ResourceManager.GetString("Notification_Update_Caption", resourceCulture);
            }
        }
        
        public static string Notification_Update_Title {
            get {
                return ResourceManager.GetString("Notification_Update_Title", resourceCulture);
            }
        }
        
        public static string Notification_Update_Title_ElveMex {
            get {
                return ResourceManager.GetString("Notification_Update_Title_ElveMex", resourceCulture);
            }
        }
        
        public static string Preferences_Alpha {
            get {
                return ResourceManager.GetString("Preferences_Alpha", resourceCulture);
            }
        }

        public static string Preferences_AppVersionLabel {
            get {
                return ResourceManager.GetString("Preferences_AppVersionLabel", resourceCulture);
            }
        }
        
        public static string Preferences_AppVersionLabel_WithTrack {
            get {
                return ResourceManager.GetString("Preferences_AppVersionLabel_WithTrack", resourceCulture);
            }
        }

        public static string Preferences_AutoUpdates {
            get {
                return ResourceManager.GetString("Preferences_AutoUpdates", resourceCulture);
            }
        }
    }
}
