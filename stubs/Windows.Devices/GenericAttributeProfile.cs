// Stands in for Windows.Devices.Bluetooth.GenericAttributeProfile: a meter's glucose service, opened by
// the id of its service entry or from its device, and the characteristics it offers (those listed on its
// line in BluetoothStack). Asked on the record access control point for all stored records, the service
// sends the meter's records as glucose measurement and context values, encoded as the Bluetooth Glucose
// Profile sets out, to the characteristics the client has asked to notify it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public class GattDeviceService : IDisposable
    {
        private readonly Meter _meter;
        private readonly List<GattCharacteristic> _characteristics;

        internal GattDeviceService(Meter meter)
        {
            _meter = meter;
            _characteristics = meter.Characteristics.Select(id => new GattCharacteristic(this, id)).ToList();
        }

        public Guid Uuid => GattServiceUuids.Glucose;

        public static IAsyncOperation<GattDeviceService> FromIdAsync(string deviceId) =>
            new AsyncOperation<GattDeviceService>(() => BluetoothStack.Meters().Where(m => m.ServiceId == deviceId).Select(m => new GattDeviceService(m)).FirstOrDefault());

        public IReadOnlyList<GattCharacteristic> GetCharacteristics(Guid characteristicUuid) =>
            _characteristics.Where(c => GattCharacteristic.ConvertShortIdToUuid(c.ShortId) == characteristicUuid).ToList();

        // Closing the service ends its connection: none of its characteristics is reached after.
        public void Dispose() => _characteristics.Clear();

        // The meters' glucose service includes no other service.
        public IReadOnlyList<GattDeviceService> GetIncludedServices(Guid serviceUuid) => new List<GattDeviceService>();

        // A request to the record access control point: op code 1 (report stored records) with operator 1
        // (all records) sends each record as a glucose measurement, then its context when it has a meal.
        // The response follows on the control point: op code 6, operator 0, the request's op code and
        // 1 (success), 6 (no records found) or 2 (op code not supported).
        internal void Control(byte[] request)
        {
            var all = request.Length == 2 && request[0] == 1 && request[1] == 1;
            var records = all ? _meter.Records.ToList() : new List<string[]>();
            foreach (var record in records)
            {
                Send(0x2A18, Measurement(record));
                if (record[3] != "0")
                    Send(0x2A34, new byte[] { 0x02, (byte)ushort.Parse(record[0]), (byte)(ushort.Parse(record[0]) >> 8), byte.Parse(record[3]) });
            }
            Send(0x2A52, new byte[] { 6, 0, request[0], (byte)(!all ? 2 : records.Count > 0 ? 1 : 6) });
        }

        private void Send(ushort id, byte[] value) => _characteristics.FirstOrDefault(c => c.ShortId == id)?.Send(value);

        // Flags (time offset, concentration in kg/L with type and sample location, context following when
        // the record has a meal), sequence number, base time (year, month, day, hours, minutes, seconds),
        // time offset 0, the concentration as the SFLOAT <mg/dL> x 10^-5 kg/L, then type 1 (capillary whole
        // blood) and sample location 1 (finger) in one byte.
        private static byte[] Measurement(string[] record)
        {
            var sequence = ushort.Parse(record[0]);
            var time = DateTime.ParseExact(record[1], "yyyyMMddHHmm", CultureInfo.InvariantCulture);
            var concentration = 0xB000 | int.Parse(record[2]);
            return new byte[] { (byte)(record[3] != "0" ? 0x13 : 0x03), (byte)sequence, (byte)(sequence >> 8),
                (byte)time.Year, (byte)(time.Year >> 8), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, 0,
                0, 0, (byte)concentration, (byte)(concentration >> 8), 0x11 };
        }
    }

    public class GattCharacteristic
    {
        private readonly GattDeviceService _service;
        private GattClientCharacteristicConfigurationDescriptorValue _configuration;

        internal GattCharacteristic(GattDeviceService service, ushort shortId)
        {
            _service = service;
            ShortId = shortId;
        }

        internal ushort ShortId { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        // Puts the 16-bit id into the Bluetooth base UUID 0000xxxx-0000-1000-8000-00805F9B34FB.
        public static Guid ConvertShortIdToUuid(ushort shortId) => new Guid(shortId, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) =>
            new AsyncOperation<GattCommunicationStatus>(() =>
            {
                _configuration = clientCharacteristicConfigurationDescriptorValue;
                return GattCommunicationStatus.Success;
            });

        // Of the meter's characteristics only the record access control point takes a value.
        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value) =>
            new AsyncOperation<GattCommunicationStatus>(() =>
            {
                CryptographicBuffer.CopyToByteArray(value, out var request);
                if (ShortId == 0x2A52)
                    _service.Control(request);
                return GattCommunicationStatus.Success;
            });

        internal void Send(byte[] value)
        {
            if (_configuration != GattClientCharacteristicConfigurationDescriptorValue.None)
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(CryptographicBuffer.CreateFromByteArray(value)));
        }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; }
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify,
        Indicate
    }

    public enum GattCommunicationStatus
    {
        Success
    }

    public static class GattServiceUuids
    {
        public static Guid Glucose => GattCharacteristic.ConvertShortIdToUuid(0x1808);
    }
}
