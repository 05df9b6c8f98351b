/*
 * Empty class in LanteLor.Apps, with no members or behavior.
 */
namespace LanteLor.Apps
{
	public class Client
	{
	}
}
