using ObmeLia.Utilities;

namespace Security.Tests.Library;

public class WebUtilitiesTests
{
    /// <summary>
    /// The last case only begins with the service host. A longer host with that prefix must not
    /// pass.
    /// </summary>
    [Theory]
    [InlineData("https://acme.endpointhealth.svc-vendor.example/report", true)]
    [InlineData("http://acme.endpointhealth.svc-vendor.example/report", false)]
    [InlineData("https://acme.endpointhealth.svc-vendor.example.attacker.test/report", false)]
    public void OnlyHttpsUrisOnTheRequestCommandHostsAreValid(string uri, bool valid)
    {
        Assert.Equal(valid, WebUtilities.IsValidValnovanUri(new Uri(uri)));
    }
}
