/*
 * Starts a set of continuous monitors in order and later disposes them all through one object.
 * Start runs its loop at most once, and errors from either loop are logged rather than thrown.
 */
using ObmeLia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObmeLia.Monitoring
{
	public class ContinuousMonitorManager : IContinuousMonitor, IDisposable
	{
		private static readonly ILog _logger = LogManager.GetLogger<ContinuousMonitorManager>();

		private bool _isStarted;
		private readonly List<IContinuousMonitor> _monitors;

		public ContinuousMonitorManager(List<IContinuousMonitor> monitors)
		{
			// A null list gives an empty manager and null entries are dropped, so the loops below
			// never meet a null monitor.
			_monitors = [.. monitors?.Where(m => m != null) ?? []];
			_isStarted = false;
		}

		public async Task Start()
		{
			try
			{
				if (_isStarted)
				{
					return;
				}

				_logger.Info("Starting continuous monitors");
				// The flag is set before any monitor starts, so if one throws, the remaining
				// monitors are skipped and every later Start call returns at once.
				_isStarted = true;
				foreach (var monitor in _monitors)
				{
					// Each monitor is awaited before the next one starts, in list order.
					await monitor.Start();
				}
				_logger.Info("Started continuous monitors");
			}
			catch (Exception e)
			{
				_logger.Error("An error occured starting the continuous monitors", e);
			}
		}

		public void Dispose()
		{
			try
			{
				_logger.Info("Stopping continuous monitors");
				foreach (var monitor in _monitors)
				{
					monitor.Dispose();
				}
				_logger.Info("Stopped continuous monitors");
			}
			catch (Exception e)
			{
				_logger.Error("An error occured stopping the continuous monitors", e);
			}
		}
	}
}
