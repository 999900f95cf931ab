// Stands in for the Windows Runtime's byte buffer (Windows.Storage.Streams.IBuffer) and the calls of
// Windows.Security.Cryptography.CryptographicBuffer that turn bytes into one and back.
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value) => new ByteBuffer((byte[])value.Clone());

        public static void CopyToByteArray(IBuffer buffer, out byte[] value) => value = (byte[])((ByteBuffer)buffer).Bytes.Clone();
    }
}
