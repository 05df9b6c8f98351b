/*
 * Process information record whose six fields are all pointer-sized nint values.
 */
namespace ObmeLia.Utilities;

public struct PROCESS_BASIC_INFORMATION
{
    public nint ExitStatus;
    public nint PebBaseAddress;
    public nint AffinityMask;
    public nint BasePriority;
    public nint UniqueProcessId;
    public nint InheritedFromUniqueProcessId;
}
