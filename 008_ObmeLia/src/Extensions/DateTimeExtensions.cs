namespace ObmeLia.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Whole seconds from the start time to now; null when the start time is unknown.
        /// </summary>
        public static int? ElapsedSecondsSince(this DateTime? start, DateTime now)
        {
            return start.HasValue ? (int)(now - start.Value).TotalSeconds : null;
        }
    }
}
