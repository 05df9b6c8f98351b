using LanteLor.Models;
using LanteLor.State;
using ObmeLia.Enums;
using ObmeLia.Utilities.Services;
using static ObmeLia.Remediation.RemediationEntities;

namespace Security.Windows.Tests.Desktop;

public class ResourcesTests
{
    // The App loads both texts at start, from pack://application:,,,/resources/<name> (the pack
    // scheme is WPF's; a file URI has the same path).
    private static byte[] Load(string name) =>
        new ResourceService().LoadResourceFromApplication(new Uri("file:///resources/" + name), typeof(ActionCreator).Assembly);

    [Fact]
    public void WindowsHelloFailureHasItsStatusTextAndRemediation()
    {
        var serializer = new SerializeService();
        var status = new HealthStatusResources();
        status.HealthStatusTextDict = status.ConvertToStatusTextDict(serializer.ReadObjectFromBytes<RemediationEntityList>(Load("healthstatus.resources.json")));

        var item = new HealthCheckItemModel(RemediationEntity.WindowsHelloNotEnrolled, status, HealthStatus.Critical);
        var remediation = RemediationResources.LoadFromBytes(Load("remediation.resources.json"), serializer).FindByEntity(item.RemediationEntity);

        Assert.Equal("Windows Hello is not set up", item.ItemText);
        Assert.Equal("Set up Windows Hello", remediation.Title);
        // An entity the text resource lacks gets empty text.
        Assert.Equal("", new HealthCheckItemModel(RemediationEntity.Unknown, status, HealthStatus.Critical).ItemText);
    }
}
