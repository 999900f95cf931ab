// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile: a meter's glucose service, opened by
// the id of its service entry, and the characteristics it offers (those listed on its line in BluetoothStack).
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public class GattDeviceService
    {
        private readonly List<ushort> _characteristics;

        private GattDeviceService(Meter meter)
        {
            _characteristics = meter.Characteristics.ToList();
        }

        public Guid Uuid => GattServiceUuids.Glucose;

        public static IAsyncOperation<GattDeviceService> FromIdAsync(string deviceId) =>
            new AsyncOperation<GattDeviceService>(() => BluetoothStack.Meters().Where(m => m.ServiceId == deviceId).Select(m => new GattDeviceService(m)).FirstOrDefault());

        public IReadOnlyList<GattCharacteristic> GetCharacteristics(Guid characteristicUuid) =>
            _characteristics.Where(id => GattCharacteristic.ConvertShortIdToUuid(id) == characteristicUuid).Select(id => new GattCharacteristic()).ToList();

        // The meters' glucose service includes no other service.
        public IReadOnlyList<GattDeviceService> GetIncludedServices(Guid serviceUuid) => new List<GattDeviceService>();
    }

    public class GattCharacteristic
    {
        // Puts the 16-bit id into the Bluetooth base UUID 0000xxxx-0000-1000-8000-00805F9B34FB.
        public static Guid ConvertShortIdToUuid(ushort shortId) => new Guid(shortId, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);
    }

    public static class GattServiceUuids
    {
        public static Guid Glucose => GattCharacteristic.ConvertShortIdToUuid(0x1808);
    }
}
