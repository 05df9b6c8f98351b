/*
 * Carries an alert as a route string and a message string, both required non-null and set by the
 * constructor; the setters are internal, so only code in the same assembly can replace them.
 */
#region 

using JetBrains.Annotations;

#endregion

namespace ObmeLia.Command
{
    public class CalriLiaAlertCommand : ICommand
    {
        /// <summary>
        /// Every instance reports the CalriLia command type.
        /// </summary>
        public CommandType Type => CommandType.CalriLia;

        [NotNull]
        public string CalriLiaRoute
        {
            get;
            internal set;
        }

        [NotNull]
        public string CalriLiaMessage
        {
            get;
            internal set;
        }

        public CalriLiaAlertCommand([NotNull] string calriLiaRoute, [NotNull] string calriLiaMessage)
        {
            CalriLiaRoute = calriLiaRoute;
            CalriLiaMessage = calriLiaMessage;
        }
    }
}
