/*
 * Reports whether Bluetooth is available and builds a diagnostic string about the machine's
 * Bluetooth radios and drivers. Radio and adapter data come from the Windows Runtime Radio and
 * BluetoothAdapter APIs. Plug-and-play entities and system drivers are read through the injected
 * WMI service from root\cimv2. HasBluetoothDevices and the diagnostic string use the same WMI
 * query for BthLEEnum entities. The diagnostic joins hand-built JSON-like radio text with
 * JSON-serialized WMI results, and any exception becomes a failure message instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Radios;
using System.Linq;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Utilities
{
    public class BluetoothDeviceSource : IBluetoothDeviceSource
    {
        private readonly IWmiService wmiService;

        public BluetoothDeviceSource(IWmiService wmiService)
        {
            this.wmiService = wmiService;
        }

        public async Task<bool> IsPeripheralRoleSupported()
        {
            var localAdapter = await BluetoothAdapter.GetDefaultAsync();
            // A missing default adapter (null) is reported as no peripheral support rather than as
            // an error.
            return localAdapter?.IsPeripheralRoleSupported ?? false;
        }

        public bool HasBluetoothDevices()
        {
            // True when the WMI query finds at least one PnP entity with service BthLEEnum;
            // drivers and WinRT radios are not consulted.
            return GetBluetoothRadios_ViaWMI().Count > 0;
        }
        
        public async Task<string> GetFullBluetoothRadioAndDriverDescription()
        {            
            try
            {
                return $"Radios: {await GetBluetoothRadiosDescription()} " +
                       $"Radios_WMI: ${JsonSerializer.Serialize(GetBluetoothRadios_ViaWMI())}" +
                       $" Drivers: {GetBluetoothDriversDescription()}";
            }
            catch (Exception e)
            {
                // Only the exception message is kept, so any parts gathered before the failure are
                // dropped.
                return $"Failed to retrieve system bluetooth information: {e.Message}";
            }
        }

        private async Task<string> GetBluetoothRadiosDescription()
        {
            var bluetoothRadios = (await Radio.GetRadiosAsync())
                .Where(r => r.Kind == RadioKind.Bluetooth) // at the time of writing Radio.GetRadiosAsync only returned bluetooth radios but this is not guaranteed to be true in the future
                .Select(GetDescription);

            // The peripheral-role object is always the last array element, so with no Bluetooth
            // radios the result is a one-element array.
            return "[" + string.Join(", ", bluetoothRadios.Append($"{{\"PeripheralRoleSupported\": \"{await IsPeripheralRoleSupported()}\"}}")) + "]";
        }
     
        private string GetDescription(Radio radio) => $"{{\"RadioName\": \"{radio.Name}\", \"RadioState\": \"{radio.State}\"}}";
        
        private string GetBluetoothDriversDescription()
        {
            // Each matching driver becomes a dictionary of the three listed properties, serialized
            // as a JSON array.
            return JsonSerializer.Serialize(wmiService.RetrieveValuesFromWmi(
                "\\\\.\\root\\cimv2",
                "select DisplayName,Status,State from Win32_SystemDriver WHERE DisplayName LIKE \"%Bluetooth%\"",
                new List<string>
                {
                    "DisplayName",
                    "Status",
                    "State"
                }));
        }

        /// <summary>
        /// Queries windows Plug and Play services for all bluetooth radios.
        ///  
        /// Unlike, Win32_SystemDriver, Win32_PnpEntity does return a device ID
        /// </summary>
        private List<Dictionary<string,string>> GetBluetoothRadios_ViaWMI() =>  wmiService.RetrieveValuesFromWmi(
            "\\\\.\\root\\cimv2",
            // service='BthLEEnum' gets bluetooth devices of this type
            "SELECT DeviceId,Name,Manufacturer,Description,Caption FROM Win32_PnPEntity WHERE service='BthLEEnum'",
            new List<string>
            {
                "DeviceId",
                "Name",
                "Manufacturer",
                "Description",
                "Caption"
            });
    }
}
