namespace ObmeLia.Utilities
{
    /// <summary>
    /// Receives the duration measured by a <see cref="ThresholdTimer"/> when it is disposed.
    /// </summary>
    public class ElapsedTimeWrapper
    {
        public long Millis { get; set; }
    }
}
