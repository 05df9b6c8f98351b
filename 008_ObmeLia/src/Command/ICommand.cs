/*
 * Base command contracts: each command exposes its kind, and posted commands can also validate
 * themselves.
 */
namespace ObmeLia.Command
{
    public interface ICommand
    {
        CommandType Type { get; }
    }

    public interface IPostCommand : ICommand
    {
        void Validate();
    }
}
