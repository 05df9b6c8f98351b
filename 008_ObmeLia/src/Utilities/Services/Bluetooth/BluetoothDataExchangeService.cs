/*
 * Publishes an encrypted payload over Bluetooth GATT: each call stops the previous call's service,
 * creates a new one for the id, adds the payload as a characteristic under that id and advertises
 * it. Creation or add failures are logged and end the call without advertising, while an advertise
 * failure reaches the caller.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services.Bluetooth
{
	public class BluetoothDataExchangeService : IBluetoothDataExchangeService
	{
		private static readonly ILog logger = LogManager.GetLogger<BluetoothDataExchangeService>();

		private readonly IBluetoothGattServiceProvider GattServiceProvider;

		private IBluetoothGattService? LastCreatedService;

		public BluetoothDataExchangeService(IBluetoothGattServiceProvider gattServiceProvider)
		{
			GattServiceProvider = gattServiceProvider;
		}

		public async Task Advertise(string serviceId, string encryptedPayload)
		{
			if (LastCreatedService != null)
			{
				LastCreatedService.StopAdvertising();
			}

			IBluetoothGattService? gattServiceProvider;
			try
			{
				gattServiceProvider = await GattServiceProvider.Create(serviceId);
				// Stored before the characteristic is added, so a service whose add step fails is
				// still stopped on the next call.
				LastCreatedService = gattServiceProvider;
			}
			catch (Exception ex)
			{
				logger.Error("Error creating GattServiceProvider", ex);
				return;
			}

			try
			{
				await gattServiceProvider.AddCharacteristic(serviceId, encryptedPayload);
			}
			catch (Exception ex)
			{
				logger.Error("Error adding payload characteristic to service", ex);
				return;
			}

			await gattServiceProvider.Advertise(true, true);
		}
	}
}
