using System.Threading.Tasks;

namespace ObmeLia.Health
{
    /// <summary>
    /// Produces the connection-component report carried in
    /// IHealthCheckData.CalriLiaHealthReport.
    /// </summary>
    public interface ICalriLiaHealthReporter
    {
        Task<CalriLiaHealthReport> GetHealthReport();
    }
}
