using ObmeLia.Extensions;

namespace Security.Windows.Tests;

public class RouteTests
{
    [Fact]
    public void RoutesAreTheFirstPathSegment()
    {
        Assert.Equal("report", new Uri("http://127.0.0.1:53106/report?txid=1").GetRoute());
        // A URI with nothing after the root slash has no route.
        Assert.Null(new Uri("http://127.0.0.1:53106/").GetRoute());
    }
}
