using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Enums;
using Almevo.DiabetesCare.Globalization;
using TelvoNix.Fenlerio.ContourWirelessDriver.Interfaces;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;

namespace Almevo.DiabetesCare.Commons.DeviceDriver
{
    /// <summary>
    /// A Bluetooth meter found and paired through IBluetoothService. Its stored records are read
    /// through its glucose service as the Bluetooth Glucose Profile sets out.
    /// </summary>
    public class ContourWirelessDeviceDriver : IDeviceDriver
    {
        private readonly IBleDevice _device;
        private IList<Reading> _readings;

        public ContourWirelessDeviceDriver(IBleDevice device)
        {
            _device = device;
        }

        public string DeviceName
        {
            get { return _device.Name; }
        }

        public string DeviceSerialNumber
        {
            get { return UniqueIdentifier; }
        }

        public string UniqueIdentifier
        {
            get { return _device.BluetoothAddress.ToString("X12"); }
        }

        /// <summary>
        /// Downloaded at the first call: "report stored records" of "all records" is written to the
        /// record access control point; each record comes as a glucose measurement, followed by its
        /// context when it has one, and the control point's response ends the transfer.
        /// </summary>
        public IList<Reading> GetAllReadings()
        {
            if (_readings != null)
                return _readings;
            var service = BluetoothLEDevice.FromBluetoothAddressAsync(_device.BluetoothAddress).GetAwaiter().GetResult()
                .GetGattService(GattServiceUuids.Glucose);
            var records = new Dictionary<int, Reading>();
            var answered = new ManualResetEvent(false);
            Subscribe(service, 0x2A18, GattClientCharacteristicConfigurationDescriptorValue.Notify, value => Measurement(records, value));
            Subscribe(service, 0x2A34, GattClientCharacteristicConfigurationDescriptorValue.Notify, value => Context(records, value));
            var control = Subscribe(service, 0x2A52, GattClientCharacteristicConfigurationDescriptorValue.Indicate, value => answered.Set());
            control.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(new byte[] { 1, 1 })).GetAwaiter().GetResult();
            if (!answered.WaitOne(TimeSpan.FromSeconds(30)))
                throw new TimeoutException(LocalizedTechnicalTextsService.Loc("TxtMeterNoAnswer"));
            return _readings = records.Values.OrderBy(r => r.Timestamp).ToList();
        }

        private static GattCharacteristic Subscribe(GattDeviceService service, ushort id,
            GattClientCharacteristicConfigurationDescriptorValue kind, Action<byte[]> received)
        {
            var characteristic = service.GetCharacteristics(GattCharacteristic.ConvertShortIdToUuid(id))[0];
            characteristic.ValueChanged += (sender, args) =>
                {
                    byte[] value;
                    CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out value);
                    lock (service)
                        received(value);
                };
            characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(kind).GetAwaiter().GetResult();
            return characteristic;
        }

        /// <summary>
        /// Flags (bit 0 time offset, bit 1 concentration with type and sample location, bit 2 in
        /// mol/L rather than kg/L, bit 3 sensor status), sequence number, base time, then those the
        /// flags name in that order. A measurement without a concentration, or with one that is no
        /// number, gives no reading.
        /// </summary>
        private void Measurement(IDictionary<int, Reading> records, byte[] value)
        {
            var time = new DateTime(value[3] | value[4] << 8, value[5], value[6], value[7], value[8], value[9]);
            var at = 10;
            if ((value[0] & 1) != 0)
            {
                time = time.AddMinutes((short)(value[10] | value[11] << 8));
                at = 12;
            }
            var concentration = (value[0] & 2) != 0 ? SFloat(value[at] | value[at + 1] << 8) : null;
            if (concentration == null)
                return;
            records[value[1] | value[2] << 8] = new Reading
                {
                    Timestamp = time,
                    Value = (value[0] & 4) != 0 ? Math.Round(concentration.Value * 1000 / 0.0555m) : concentration.Value * 100000,
                    NoMark = true,
                    DeviceType = DeviceType.ContourPlus,
                    DeviceSerialNumber = DeviceSerialNumber,
                    DeviceUniqueIdentifier = UniqueIdentifier
                };
        }

        /// <summary>
        /// Flags (bit 0 carbohydrate, bit 1 meal, bit 7 extended flags), sequence number, then the
        /// extended flags, the carbohydrate and the meal: 1 before, 2 after a meal, 3 fasting, 4
        /// casual, 5 bedtime.
        /// </summary>
        private static void Context(IDictionary<int, Reading> records, byte[] value)
        {
            Reading reading;
            if ((value[0] & 2) == 0 || !records.TryGetValue(value[1] | value[2] << 8, out reading))
                return;
            var meal = value[3 + ((value[0] & 0x80) != 0 ? 1 : 0) + ((value[0] & 1) != 0 ? 3 : 0)];
            reading.BeforeMeal = meal == 1;
            reading.AfterMeal = meal == 2;
            reading.Fasting = meal == 3;
            reading.NoMark = meal < 1 || meal > 3;
        }

        /// <summary>
        /// A 12-bit signed mantissa and a 4-bit signed exponent of ten; null for the special values
        /// (NaN, NRes, infinities).
        /// </summary>
        private static decimal? SFloat(int raw)
        {
            var mantissa = (raw & 0x0FFF) >= 0x0800 ? (raw & 0x0FFF) - 0x1000 : raw & 0x0FFF;
            var exponent = (raw >> 12) >= 8 ? (raw >> 12) - 16 : raw >> 12;
            if (exponent == 0 && Math.Abs(mantissa) >= 0x07FE)
                return null;
            return mantissa * (decimal)Math.Pow(10, exponent);
        }
    }
}
