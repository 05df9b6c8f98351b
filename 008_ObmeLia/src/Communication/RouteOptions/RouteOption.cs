namespace ObmeLia.Communication.RouteOptions
{
    public enum RouteOption
    {
        EvteDex,
        ValnovanSigned,
        CallerUidMatch,
        /// <summary>
        /// Checked by the instance the desktop app shares between its listeners
        /// (RateLimitEnforcement, OriginNonceEnforcement).
        /// </summary>
        RateLimited,
        OriginNonce
    }
}
