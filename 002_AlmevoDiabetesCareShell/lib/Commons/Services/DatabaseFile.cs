using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using Almevo.DiabetesCare.DomainModel.Norms.Entities;
using Almevo.DiabetesCare.DomainModel.Patients.Entities;
using Almevo.DiabetesCare.DomainModel.Readings.Entities;
using Almevo.DiabetesCare.DomainModel.Repositories.Infrastructure;

namespace Almevo.DiabetesCare.Commons.Services
{
    /// <summary>
    /// The file the export writes and the import reads: the patients with their norms, visits,
    /// import sets and readings, as one element per record holding one element per property,
    /// the records each depends on first. With a password the XML is encrypted (AES, its key
    /// derived from the password and the random salt the file starts with).
    /// </summary>
    public static class DatabaseFile
    {
        private static readonly Type[] RecordTypes =
            { typeof(Patient), typeof(ValuesNorm), typeof(PatientComment), typeof(ReadingsImportSet), typeof(Reading) };
        private const int SaltLength = 16;

        /// <summary>
        /// Writes the whole database; the default norms are not a patient's and stay out.
        /// </summary>
        public static void Write(string fileName, string password)
        {
            var root = new XElement("Database");
            using (var session = NHibernateHelper.OpenSession())
                foreach (var type in RecordTypes)
                    root.Add(session.CreateCriteria(type).List().Cast<object>()
                                    .Where(r => !(r is ValuesNorm) || ((ValuesNorm)r).PatientId != Guid.Empty)
                                    .Select(ToElement));

            var stream = new MemoryStream();
            root.Save(stream);
            var xml = stream.ToArray();
            if (string.IsNullOrEmpty(password))
            {
                File.WriteAllBytes(fileName, xml);
                return;
            }
            var salt = new byte[SaltLength];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            using (var aes = CreateAes(password, salt))
            using (var encryptor = aes.CreateEncryptor())
                File.WriteAllBytes(fileName, salt.Concat(encryptor.TransformFinalBlock(xml, 0, xml.Length)).ToArray());
        }

        /// <summary>
        /// The records of the file in its order; every Guid read goes through mapId. Throws when
        /// the file is not such a file or the password is not its own.
        /// </summary>
        public static IList<object> Read(string fileName, string password, Func<Guid, Guid> mapId)
        {
            var bytes = File.ReadAllBytes(fileName);
            if (!string.IsNullOrEmpty(password))
                using (var aes = CreateAes(password, bytes.Take(SaltLength).ToArray()))
                using (var decryptor = aes.CreateDecryptor())
                    bytes = decryptor.TransformFinalBlock(bytes, SaltLength, bytes.Length - SaltLength);

            var root = XElement.Load(new MemoryStream(bytes));
            if (root.Name != "Database")
                throw new FormatException("Not a database file.");
            var records = new List<object>();
            foreach (var element in root.Elements())
            {
                var type = RecordTypes.Single(t => t.Name == element.Name.LocalName);
                var record = Activator.CreateInstance(type);
                foreach (var value in element.Elements())
                {
                    var property = type.GetProperty(value.Name.LocalName) ?? throw new FormatException(value.Name.LocalName);
                    var parsed = Parse(value.Value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                    property.SetValue(record, parsed is Guid ? mapId((Guid)parsed) : parsed, null);
                }
                records.Add(record);
            }
            return records;
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            var aes = Aes.Create();
            using (var key = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }

        private static XElement ToElement(object record)
        {
            return new XElement(record.GetType().Name,
                                record.GetType().GetProperties()
                                      .Select(p => new { p.Name, Value = p.GetValue(record, null) })
                                      .Where(p => p.Value != null)
                                      .Select(p => new XElement(p.Name, Format(p.Value))));
        }

        private static string Format(object value)
        {
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is TimeSpan)
                return XmlConvert.ToString((TimeSpan)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(TimeSpan))
                return XmlConvert.ToTimeSpan(text);
            if (type == typeof(Guid))
                return new Guid(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
