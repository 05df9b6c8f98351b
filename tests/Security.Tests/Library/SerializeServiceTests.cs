using ObmeLia.Utilities.Models;
using ObmeLia.Utilities.Services;

namespace Security.Tests.Library;

public class SerializeServiceTests
{
    /// <summary>
    /// The second flag defaults to false, and reading back must not need a parameterless
    /// constructor.
    /// </summary>
    [Fact]
    public void WritesDataMemberNamesAndReadsBackATypeWithoutParameterlessConstructor()
    {
        var service = new SerializeService();

        var json = service.WriteObjectToString(new AliveResponse(true));
        var back = service.ReadObjectFromBytes<AliveResponse>(service.WriteObjectToArray(new AliveResponse(true, true)));

        Assert.Equal("{\"has_os_user_match\":true,\"os_user_verification_failed\":false}", json);
        Assert.True(back.HasOsUserMatch);
        Assert.True(back.OsUserVerificationFailed);
    }
}
