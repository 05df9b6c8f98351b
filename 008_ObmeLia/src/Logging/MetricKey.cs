/*
 * Immutable pair of a metric's key string and its readable label, both fixed at construction.
 */
namespace ObmeLia.Logging
{
	public class MetricKey
	{
		private readonly string _key;
		private readonly string _label;

		public string Key => _key;
		public string Label => _label;

		public MetricKey(string key, string label)
		{
			_key = key;
			_label = label;
		}
	}
}
