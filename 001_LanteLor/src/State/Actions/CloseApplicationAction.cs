/*
 * A Redux action asking for the application to close, carrying an attempt count fixed at
 * construction.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class CloseApplicationAction : IAction
    {
        public int NumberOfAttempts { get; private set; }
        
        public CloseApplicationAction(int numberOfAttempts)
        {
            this.NumberOfAttempts = numberOfAttempts;
        }
    }
}
