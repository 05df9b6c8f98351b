using Polly;
using System.Net.Http;

namespace ObmeLia.Utilities;

/// <summary>
/// Provides pre-configured resilience pipelines for direct use at call sites.
/// </summary>
public interface IResiliencePipelineProvider
{
    ResiliencePipeline<HttpResponseMessage> GetHealthReportPipeline();
    ResiliencePipeline<HttpResponseMessage> GetSseReportPipeline();
    /// <summary>
    /// Typed on bool, unlike the two HTTP response pipelines above.
    /// </summary>
    ResiliencePipeline<bool> GetDvcConnectionPipeline();
}
