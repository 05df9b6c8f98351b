using System.ComponentModel;
using System.Text;
using Microsoft.Win32;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// The Windows user service: the salt store, plus the account queries on the current user.
/// </summary>
public class UserService : IUserService
{
    private const string ProfileListSubkey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\";
    private const string ProfileImagePathValue = "ProfileImagePath";
    private const int ErrorAccountRestriction = 1327;

    private readonly IProcessService processService;
    private readonly ILocalDataService localDataService;
    private readonly IWin32Wrapper win32Wrapper;
    private readonly IMarshalWrapper marshalWrapper;
    private readonly IWindowsIdentityFactory windowsIdentityFactory;
    private readonly IRegistryService registryService;

    public UserService(IProcessService processService, ILocalDataService localDataService, IWin32Wrapper win32Wrapper,
        IMarshalWrapper marshalWrapper, IWindowsIdentityFactory windowsIdentityFactory, IRegistryService registryService)
    {
        this.processService = processService;
        this.localDataService = localDataService;
        this.win32Wrapper = win32Wrapper;
        this.marshalWrapper = marshalWrapper;
        this.windowsIdentityFactory = windowsIdentityFactory;
        this.registryService = registryService;
    }

    /// <summary>
    /// Get the salt for the given user. If the salt is not found, a new salt is generated and stored.
    /// </summary>
    public string GetAndStoreSalt(string userName)
    {
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentException("Missing browser process owner");
        }

        string salt;
        try
        {
            salt = localDataService.GetSalt(userName);
            // validate the salt is in GUID format
            _ = new Guid(Convert.FromBase64String(salt));
        }
        catch (Exception)
        {
            salt = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            localDataService.SaveSalt(userName, salt);
        }

        return salt;
    }

    /// <summary>
    /// A local account's domain SID is this computer's; an Entra account has none.
    /// </summary>
    public bool IsDomainUser()
    {
        var accountDomainSid = windowsIdentityFactory.GetCurrent().AccountDomainSid;
        return accountDomainSid != null && accountDomainSid != GetAccountSid(Environment.MachineName);
    }

    public string GetDomainSid(string domainName)
    {
        return LookupAccountSid(domainName);
    }

    public string GetAccountSid(string host)
    {
        return LookupAccountSid(host);
    }

    public string GetCurrentUserSid()
    {
        return windowsIdentityFactory.GetCurrent().UserSid;
    }

    public int GetAccountMinPasswordLength()
    {
        var status = win32Wrapper.NetUserModalsGet(null, 0, out var buffer);
        if (status != 0)
        {
            throw new Win32Exception((int)status);
        }

        try
        {
            object modals = new USER_MODALS_INFO_0();
            marshalWrapper.PtrToStructure(buffer, modals);
            return (int)((USER_MODALS_INFO_0)modals).min_passwd_len;
        }
        finally
        {
            win32Wrapper.NetApiBufferFree(buffer);
        }
    }

    /// <summary>
    /// An account without a password either logs on, or is refused with ERROR_ACCOUNT_RESTRICTION
    /// where blank passwords are limited to console logons; any other refusal means the empty
    /// password was wrong.
    /// </summary>
    public bool LogonUserWithNoPassword()
    {
        if (win32Wrapper.LogonUser(Environment.UserName, Environment.UserDomainName, string.Empty,
                Win32Constants.LOGON32_LOGON_INTERACTIVE, Win32Constants.LOGON32_PROVIDER_DEFAULT, out var token))
        {
            win32Wrapper.CloseHandle(token);
            return true;
        }

        return marshalWrapper.GetLastWin32Error() == ErrorAccountRestriction;
    }

    public string GetProfilePathForUserSid(string userSid)
    {
        return registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, ProfileListSubkey + userSid, ProfileImagePathValue);
    }

    /// <summary>
    /// LookupAccountName is called once to learn the buffer sizes and again to fill them.
    /// </summary>
    private string LookupAccountSid(string accountName)
    {
        int sidLength = 0;
        int domainLength = 0;
        win32Wrapper.LookupAccountName(null, accountName, null, ref sidLength, null, ref domainLength, out _);
        var error = marshalWrapper.GetLastWin32Error();
        if (error != Win32Errors.ERROR_INSUFFICIENT_BUFFER)
        {
            throw new Win32Exception(error);
        }

        var sid = new byte[sidLength];
        var domain = new StringBuilder(domainLength);
        if (!win32Wrapper.LookupAccountName(null, accountName, sid, ref sidLength, domain, ref domainLength, out _)
            || !win32Wrapper.ConvertSidToStringSid(sid, out var sidString))
        {
            throw new Win32Exception(marshalWrapper.GetLastWin32Error());
        }

        try
        {
            return marshalWrapper.PtrToStringAuto(sidString);
        }
        finally
        {
            win32Wrapper.LocalFree(sidString);
        }
    }
}
