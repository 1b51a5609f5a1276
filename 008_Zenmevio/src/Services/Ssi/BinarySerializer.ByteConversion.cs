/*
 * Converts integers to and from little-endian byte arrays: ToByte writes the lowest byte first,
 * and ToNumber rebuilds a value from as many bytes as it is given. The writer and the reader must
 * agree on the width.
 */
namespace Zenmevio.Services.Ssi
{
    /// <summary>
    /// Number conversions of BinarySerializer: little-endian, the C++ side's order, both when
    /// writing and when reading.
    /// </summary>
    public partial class BinarySerializer
    {
        private static byte[] ToByte(long data)
        {
            return ToByte((ulong)data, 8);
        }

        private static byte[] ToByte(int data)
        {
            // Example: -1 becomes FF FF FF FF.
            return ToByte((ulong)(uint)data, 4);
        }

        private static byte[] ToByte(ushort data)
        {
            return ToByte((ulong)data, 2);
        }

        private static byte[] ToByte(ulong data, int size)
        {
            byte[] bytes = new byte[size];
            for (int i = 0; i < size; i++)
            {
                // Example: 0x1234 with size 2 gives 34 12.
                bytes[i] = (byte)(data >> (8 * i));
            }
            return bytes;
        }

        private static long ToLong(byte[] bytes)
        {
            return (long)ToNumber(bytes);
        }

        private static int ToInt(byte[] bytes)
        {
            return (int)ToNumber(bytes);
        }

        private static ushort ToUshort(byte[] bytes)
        {
            return (ushort)ToNumber(bytes);
        }

        private static ulong ToNumber(byte[] bytes)
        {
            ulong data = 0;
            // Reading from the last byte down leaves bytes[0] as the lowest byte, so 34 12 gives
            // 0x1234. The narrowing casts keep the low bits, so FF FF FF FF read by ToInt gives
            // -1.
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                data = (data << 8) | bytes[i];
            }
            return data;
        }
    }
}
