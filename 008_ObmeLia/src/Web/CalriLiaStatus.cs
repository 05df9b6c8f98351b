namespace ObmeLia.Web
{
    /// <summary>
    /// A CalriLia instance found on a local port, with what it reported about itself.
    /// </summary>
    public class CalriLiaStatus
    {
        public CalriLiaStatus(CalriLiaStatusResponse status, int port)
        {
            Status = status;
            Port = port;
        }

        public CalriLiaStatusResponse Status { get; }

        public int Port { get; }
    }
}
