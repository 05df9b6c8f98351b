namespace LanteLor.Resources {
    public partial class LocalizationResources {

        public static string DesktopAuthenticator_EnableWindowsHello_OpenSignInOptions {
            get {
                int keyIndex = 18;
                string encodedKey = "SYR3GSTNV2NGCNIPY35DHW5IBTWR9GIC0XLF9MCOP3IVOXKL25W2E";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_EnableWindowsHello_SelectAWindowsHelloSignInMethod {
            get {
                int keyIndex = 1;
                string encodedKey = "H08BAOY4FA4QT2ONQ2KUPV7D9JW30B5NNWNF6ARR11I9OCQWRW0REV";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_EnableWindowsHello_SetupCompleteTitle {
            get {
                int keyIndex = 12;
                string encodedKey = "2FVD3UF5TQMS9WOF4NZOTX0Z4SDD9S1XCDL11OK18VFW7J8UAOKKIVRS6J530E";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_EnableWindowsHello_Success {
            get {
                int keyIndex = 6;
                string encodedKey = "S5GH963TM48ESELZLNJQNQ0YK9XTJPHN06IAYJ9N3ITR1G6LK150U3R3VEH";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_EnableWindowsHello_SetupCompleteEnrollPrompt {
            get {
                int keyIndex = 18;
                string encodedKey = "N3XRVO882RJQZGQ458JUPWX35669GJ2L7P8CAY8BOKVNV8H72F487O8S";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_EnableWindowsHello_SetupCompleteMfaPrompt {
            get {
                int keyIndex = 14;
                string encodedKey = "W86S0FXSI57OIGAKUZRRQNGKCJ32K8ASJEWDFF0G577P3ZM8475JXIERFI";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_EnableWindowsHello_WaitingForWindowsHello {
            get {
                int keyIndex = 2;
                string encodedKey = "18AMBTY47IMVYT6EG7Z9CYJBXAX65VV6K6KUDHUJWEUOAF19HN8SK2";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_ErrorPage_Body {
            get {
                int keyIndex = 2;
                string encodedKey = "JX1U7SB1DXNJKV6VYQLG55ZNV9HVGFCX7V7X1507YLNQB9L67K";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_ErrorPage_Button_OK {
            get {
                int keyIndex = 11;
                string encodedKey = "IDGJOJIXM90AIW7WG5RRQKRTHZZWX1R0MVOBS4TVWVGIQOMG7S9";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_ErrorPage_SigningKeyUnavailable_Body {
            get {
                int keyIndex = 15;
                string encodedKey = "SED8SV4SQCQXA9K51AYHVUNBM672FWET72YWYY8LS6XGMF7SE6F1NH31";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_ErrorPage_SigningKeyUnavailable_Title {
            get {
                int keyIndex = 1;
                string encodedKey = "O3PN5VSEG09I23MM2QROGOLMYSK5BBGIGKR8YDN1J8KG9HSQT07QIGW7";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_ErrorPage_Title {
            get {
                int keyIndex = 4;
                string encodedKey = "DKCFMN66IP0YW1BV4JXQZBCZG6C4YOYZ69P9R96QF1G6T3OLEG713REL";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_ErrorPage_WindowsHelloUnsupported_Body {
            get {
                int keyIndex = 17;
                string encodedKey = "YYOOZ48WVDVCA7Z8QNRSN1MGK5A7J8MHD5BFMFIGWM2UA5F77MOUDFT2J";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_ErrorPage_WindowsHelloUnsupported_Title {
            get {
                int keyIndex = 6;
                string encodedKey = "41UOCSDB4DN2QKHFZ9KF7L0DPGXEU19EF6AQC8F6SXCLEB3MC1ANHIA814X5PZB";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_MfaRequest_Approve {
            get {
                int keyIndex = 14;
                string encodedKey = "B3DTKWB98F86G0X2T8DF6S8KRFOASDGXMXJUDW8B9S5QPNO6L98JWYCW";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_MfaRequest_AuthWithWindowsHelloDescription {
            get {
                int keyIndex = 9;
                string encodedKey = "T23U10U9CPS31FD61HSQ2PST3QNQBARER4RGM73EHUG3J7T1YG";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_MfaRequest_Body {
            get {
                int keyIndex = 13;
                string encodedKey = "N06HOV3A64954OJE33ATG01SUNYYUY2MZOZXFBGHG5VAEOMM3EE3L9Y";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
        
        public static string DesktopAuthenticator_MfaRequest_Confirmation_Approved {
            get {
                int keyIndex = 18;
                string encodedKey = "1J5WI1Z5PTWXVGNAVIBP9SOZ16FXSIUSYTBUO7SVHZJAM6TC0GAD1Q41";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_MfaRequest_Confirmation_Denied {
            get {
                int keyIndex = 0;
                string encodedKey = "NLGANXYZ1CBL1OUC6CWD4KKW09Y2U2HEKRDVKK4LY90U4FI9PPWO8B6";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_MfaRequest_Deny {
            get {
                int keyIndex = 13;
                string encodedKey = "5BS6YYUI4YUXHA8LPE4PE4X97X5OKS8AB2UTPEFUI5C3GZELC";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticator_MfaRequest_Title {
            get {
                int keyIndex = 0;
                string encodedKey = "6QJDWPN587VBOJL2DF5YA53GV25RR9PRV6MH9H2I1ILWKD527S7C0W";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticatorEnroll_CancelToast_Body {
            get {
                int keyIndex = 14;
                string encodedKey = "XG955HZQ80PJIBXWH8KDUWNFM8HYF1V2FMH2PFCA4KBS0XH1XAMYSCZ1EN3";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string DesktopAuthenticatorEnroll_CancelToast_Title {
            get {
                int keyIndex = 1;
                string encodedKey = "G8JTQPCMMBU34KILUZOFVL1N4Y2YOP42X8KYXMJBKQPMIDTX";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }

        public static string CalriLia_Alert_Error_CertificateError_Description {
            get {
                int keyIndex = 16;
                string encodedKey = "6POGOPWXR4O5LVUHBVHBTUP8Q9CUQ51ZJSOLE5X9QN8OHRKZRG699SM";
                return ResourceManager.GetString(LanteLor.Apps.Client.b
                  ("", keyIndex, encodedKey), resourceCulture);
            }
        }
    }
}
