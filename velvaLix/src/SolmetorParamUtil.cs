/*
 * Converts between raw byte arrays and typed values according to ParamType, and builds bit masks
 * for parameters that occupy part of a 1-, 2-, 4- or 8-byte field. The conversions use
 * BitConverter, so multi-byte values follow the machine's byte order. Each mask is returned boxed
 * as the unsigned type matching the byte length, so callers must unbox it as that type.
 */
using System;
using System.Text;

namespace velvaLix
{
    public static class SolmetorParamUtil
    {
        /// <summary>
        /// byte 배열을 받아 ParamType에 맞게 데이터를 파싱합니다.
        /// </summary>
        /// <param name="bytes">파싱할 byte 배열</param>
        /// <param name="type">리턴할 데이터의 ParamType</param>
        public static object ByteArrayToValue(byte[] bytes, ParamType type)
        {
            switch (type)
            {
                case ParamType.Boolean:
                    // Only the first byte is read, and any nonzero value gives true; an empty
                    // array throws.
                    return BitConverter.ToBoolean(bytes, 0);
                case ParamType.Byte:
                    // Byte accepts exactly one byte; longer or empty arrays throw
                    // ArgumentException.
                    if (bytes.Length == 1) return bytes[0];
                    throw new ArgumentException("ParamType.Byte는 길이 1의 바이트 배열만 허용됩니다.", nameof(bytes));
                case ParamType.ByteArray:
                    // The input array itself is returned, not a copy.
                    return bytes;
                case ParamType.Integer:
                case ParamType.Enum:
                    // The first four bytes are read as Int32 and any further bytes are ignored;
                    // fewer than four throws. The result is a boxed int.
                    return BitConverter.ToInt32(bytes, 0);
                case ParamType.String:
                    // The final byte is excluded from decoding; for example, {0x41, 0x42, 0x00}
                    // gives "AB". An empty array gives a count of -1 and throws.
                    return Encoding.UTF8.GetString(bytes, 0, bytes.Length - 1);
                case ParamType.Short:
                    return BitConverter.ToInt16(bytes, 0);
                case ParamType.Float:
                    // Four bytes are read as a single-precision float and widened to double, so
                    // 0.1f comes back as about 0.100000001.
                    return (double)BitConverter.ToSingle(bytes, 0);
                case ParamType.Struct:
                    return bytes;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "지원하지 않는 ParamType입니다.");
            }
        }

        /// <summary>
        /// 지정된 값과 데이터 타입에 따라 바이트 배열로 변환합니다.
        /// </summary>
        /// <param name="value">변환할 값</param>
        /// <param name="type">Parameter Type</param>
        public static byte[] ValueToByteArray(object value, ParamType type)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Integer, Enum and Float values are converted, so the boxed long and double that
            // IntValue and FloatValue store are accepted. The other casts unbox, so value must
            // already be exactly the boxed type named; a boxed int for Short throws
            // InvalidCastException.
            switch (type)
            {
                case ParamType.Boolean:
                    return BitConverter.GetBytes((bool)value);
                case ParamType.Byte:
                    return new byte[] { (byte)value };
                case ParamType.ByteArray:
                    return (byte[])value;
                case ParamType.Integer:
                case ParamType.Enum:
                    // Convert.ToInt32 accepts the boxed long or double, but throws
                    // OverflowException outside the Int32 range; the result is always four bytes.
                    return BitConverter.GetBytes(Convert.ToInt32(value));
                case ParamType.String:
                    // The string's UTF-8 bytes are returned as they are, one or more bytes per
                    // character.
                    return Encoding.UTF8.GetBytes((string)value);
                case ParamType.Short:
                    return BitConverter.GetBytes((short)value);
                case ParamType.Float:
                    // The double is narrowed to a 4-byte single, losing precision beyond about
                    // seven significant digits.
                    return BitConverter.GetBytes(Convert.ToSingle(value));
                case ParamType.Struct:
                    return (byte[])value;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "지원하지 않는 ParamType입니다.");
            }
        }

        /// <summary>
        /// 지정된 바이트 길이와 비트 범위로 마스크를 생성합니다.
        /// </summary>
        /// <param name="byteLength">바이트 길이 (1, 2, 4, 8)</param>
        /// <param name="mBit">다중 비트 범위</param>
        /// <returns>생성된 마스크</returns>
        public static object CreateMask(int byteLength, MultiBit mBit)
        {
            // Only these four lengths have a matching unsigned type for the mask.
            if (byteLength != 1 && byteLength != 2 && byteLength != 4 && byteLength != 8)
            {
                throw new ArgumentOutOfRangeException(nameof(byteLength), byteLength, "ByteLength는 1, 2, 4, 8 중 하나여야 합니다.");
            }

            // LSB and MSB are inclusive bit indices counted from bit 0; a single bit may be given
            // as LSB equal to MSB.
            if (mBit.LSB < 0 || mBit.MSB < mBit.LSB)
            {
                throw new ArgumentException("LSB는 0 이상이고 MSB는 LSB 이상이어야 합니다.", nameof(mBit));
            }

            // This is the highest valid bit index: 7, 15, 31 or 63 for lengths 1, 2, 4 and 8.
            var maxBitLength = byteLength * 8 - 1;
            if (mBit.MSB > maxBitLength)
            {
                throw new ArgumentOutOfRangeException(nameof(mBit), mBit.MSB, $"MSB 값은 0 ~ {maxBitLength} 범위여야 합니다.");
            }

            switch (byteLength)
            {
                case 1:
                    byte mask8 = 0;
                    for (var i = mBit.LSB; i <= mBit.MSB; i++)
                    {
                        // Each bit from LSB through MSB is set; for example, LSB 2 and MSB 4 give
                        // 0b00011100, which is 0x1C.
                        mask8 |= (byte)(1 << i);
                    }
                    return mask8;
                case 2:
                    ushort mask16 = 0;
                    for (var i = mBit.LSB; i <= mBit.MSB; i++)
                    {
                        // The shift is done in int and then cast, which holds up to bit 15, the
                        // highest bit allowed for two bytes.
                        mask16 |= (ushort)(1 << i);
                    }
                    return mask16;
                case 4:
                    var mask32 = 0U;
                    for (var i = mBit.LSB; i <= mBit.MSB; i++)
                    {
                        // An unsigned 1U keeps bit 31 a positive uint rather than a negative int.
                        mask32 |= 1U << i;
                    }
                    return mask32;
                case 8:
                    var mask64 = 0UL;
                    for (var i = mBit.LSB; i <= mBit.MSB; i++)
                    {
                        // 1UL is required because a shift on int uses only the low five bits of
                        // the count, so 1 << 32 would give 1 instead of bit 32.
                        mask64 |= 1UL << i;
                    }
                    return mask64;
                default:
                    // This line is reached for no length, since byteLength was checked above.
                    throw new InvalidOperationException("도달 불가능한 코드입니다.");
            }
        }

        /// <summary>
        /// 지정된 바이트 길이와 단일 비트 위치로 마스크를 생성합니다.
        /// </summary>
        /// <param name="byteLength">바이트 길이 (1, 2, 4, 8)</param>
        /// <param name="sBit">단일 비트 위치</param>
        /// <returns>생성된 마스크</returns>
        public static object CreateMask(int byteLength, SingleBit sBit)
        {
            if (byteLength != 1 && byteLength != 2 && byteLength != 4 && byteLength != 8)
            {
                throw new ArgumentOutOfRangeException(nameof(byteLength), byteLength, "ByteLength는 1, 2, 4, 8 중 하나여야 합니다.");
            }

            var maxBit = byteLength * 8 - 1;
            // Bit must lie between 0 and the highest index for the byte length; for example, 0–15
            // for two bytes.
            if (sBit.Bit < 0 || sBit.Bit > maxBit)
            {
                throw new ArgumentOutOfRangeException(nameof(sBit), sBit.Bit, $"Bit 값은 0 ~ {maxBit} 범위여야 합니다.");
            }

            switch (byteLength)
            {
                case 1:
                    return (byte)(1 << sBit.Bit);
                case 2:
                    // For example, byteLength 2 and Bit 9 give (ushort)0x0200.
                    return (ushort)(1 << sBit.Bit);
                case 4:
                    return 1U << sBit.Bit;
                case 8:
                    // 1UL again keeps shifts of 32 and above correct for eight-byte fields.
                    return 1UL << sBit.Bit;
                default:
                    throw new InvalidOperationException("도달 불가능한 코드입니다.");
            }
        }
    }
}
