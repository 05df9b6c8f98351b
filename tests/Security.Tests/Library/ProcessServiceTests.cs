using ObmeLia.Utilities.Services;

namespace Security.Tests.Library;

public class ProcessServiceTests
{
    /// <summary>
    /// The exit code the rpm package check reads, from a command that writes more than a pipe holds.
    /// </summary>
    [Fact]
    public void AnExitCodeComesBackAfterMuchOutput()
    {
        var run = Task.Run(() => new ProcessService().RunCommandGetExitCode("head", "-c 1000000 /dev/zero"));

        Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(0, run.Result);
    }
}
