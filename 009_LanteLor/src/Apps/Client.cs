namespace LanteLor.Apps
{
    /// <summary>
    /// Empty type with no members; it holds no state of its own.
    /// </summary>
    public class Client
    {
    }
}
