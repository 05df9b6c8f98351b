namespace ObmeLia.Health;

/// <summary>
/// Values represent the WSC_SECURITY_PROVIDER enumeration as decribed at https://learn.microsoft.com/en-gb/windows/win32/api/wscapi/ne-wscapi-wsc_security_provider
/// </summary>
public enum WSC_SECURITY_PROVIDER
{
    /// <summary>
    /// Each provider is a single bit, so values combine with |, but without [Flags] a combined
    /// value prints as a number.
    /// </summary>
    Firewall = 0x00000001,
    AutoUpdateSettings = 0x00000002,
    AntiVirus = 0x00000004,
    AntiSpyware = 0x00000008,
    InternetSettings = 0x00000010,
    UserAccountControl = 0x00000020,
    Service = 0x00000040,
    None = 0x00000000
}

/// <summary>
/// Values represent the WSC_SECURITY_PROVIDER_PRODUCT_STATE enumeration as decribed at https://learn.microsoft.com/en-gb/windows/win32/api/wscapi/ne-wscapi-wsc_security_provider_product_state
/// </summary>
public enum WSC_SECURITY_PROVIDER_PRODUCT_STATE
{
    /// <summary>
    /// Values are not in sequence, so compare against members rather than by ordering.
    /// </summary>
    Off = 0x00000000,
    On = 0x00000010,
    Snoozed = 0x00000001,
    Expired = 0x00000020
}

/// <summary>
/// Values represent the WSC_SECURITY_SIGNATURE_STATUS enumeration as decribed at https://learn.microsoft.com/en-gb/windows/win32/api/wscapi/ne-wscapi-wsc_security_signature_status
/// </summary>
public enum WSC_SECURITY_SIGNATURE_STATUS
{
    /// <summary>
    /// OutOfDate is 1 and UpToDate is 0, so the default value reads as up to date.
    /// </summary>
    OutOfDate = 0x00000001,
    UpToDate = 0x00000000
}
