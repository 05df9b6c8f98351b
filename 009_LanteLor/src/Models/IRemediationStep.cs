/*
 * A remediation step contract that exposes only a settable integer Index.
 */
namespace LanteLor.Models
{
    public interface IRemediationStep
    {
        int Index { get; set; }
    }
}
