namespace ObmeLia.Communication.RouteOptions
{
    public enum RouteOption
    {
        /// <summary>
        /// EvteDex and CallerUidMatch are the options the handlers here use.
        /// </summary>
        EvteDex,
        ValnovanSigned,
        CallerUidMatch
    }
}
