/*
 * Defines the data types the client shares: operation codes of a tech cycle, a status record,
 * analog samples and their settings, a server entry, and a passport record that converts to and
 * from a binary layout. Pasport.PaspByte writes a short header and, when present, the passport
 * fields one after another. Numbers go through BitConverter, and text goes into fixed-width,
 * zero-padded code page 866 fields. Its setter reads the same layout back in the same order. Dates
 * and text go through the helper pairs ByteToDate/DateToByte and ByteToString/StringToByte, so
 * changing one side of a pair means changing the other.
 */
namespace DataClient.Struct
{
    using System;
    using System.Collections.Generic;

    public class TechCycle
    {
        /// <summary>
        /// Backed by sbyte so its values match the raw signed index; errno uses sbyte.MinValue,
        /// -128, which no other member uses.
        /// </summary>
        public enum Oper : sbyte
        {
            errno = sbyte.MinValue,
            end_cycle_manual = -1,
            end_cycle = 0,
            unload_load = 1,
            vac_priv = 2,
            priv = 5,
            cool_priv = 6,
            look_priv = 7,
            vac_plav = 8,
            melt_bath = 9,
            plav = 10,
            VUR = 11,
            cool_plav = 12,
            unload_kit = 13,
            vac_oplav = 14,
            oplav = 15,
            cool_oplav = 16,
            flow_metal = 17,
            check_protect = 25
        }

        public DateTime start;
        /// <summary>
        /// Raw operation code; null, or a value with no Oper member, reads as errno through
        /// Operation.
        /// </summary>
        public sbyte? index;
        public Oper Operation
        {
            // Enum.IsDefined needs the boxed value to have the enum's underlying type, which sbyte
            // matches here. Example: index 3 has no member and reads as errno, while 10 reads as
            // plav.
            get => (index.HasValue && Enum.IsDefined(typeof(Oper), index.Value)) ? (Oper)index.Value : Oper.errno;
            // Setting errno stores -128, which reads back as errno.
            set => index = (sbyte)value;
        }
    }
    public class NetStatus
    {
        public enum Status : int
        {
            wait = 0,
            in_progress = 1,
            complete = 2
        }

        /// <summary>
        /// Both counters start at zero and the status starts at wait.
        /// </summary>
        public uint fullSize = 0;
        public uint size = 0;
        public Status stat = Status.wait;
    }
    public class Analog
    {
        /// <summary>
        /// null means no value; date defaults to the local time at creation.
        /// </summary>
        public double? value = null;
        public DateTime date = DateTime.Now;
    }
    public class ConfAnalog
    {
        /// <summary>
        /// Defaults: id -1, no names, min and max spanning the whole double range, zero 0, mul 1,
        /// not logarithmic, and no byte ids.
        /// </summary>
        public int id = -1;
        public string name = null;
        public string sname = null;
        public string measure = null;
        public double min = double.MinValue;
        public double max = double.MaxValue;
        public double zero = 0;
        public double mul = 1;
        public bool logarithm = false;
        public int[] byteId = Array.Empty<int>();
    }
    public class Pasport
    {
        /// <summary>
        /// Reads the date found at the start of the array.
        /// </summary>
        private DateTime? ByteToDate(byte[] arr)
        {
            return ByteToDate(arr, 0);
        }
        /// <summary>
        /// Seven bytes: a 16-bit year in the machine's byte order, then month, day, hour, minute
        /// and second, one byte each. A null or too-short array gives null. Bytes that form no
        /// valid date, such as month 13, make the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private DateTime? ByteToDate(byte[] arr, int index)
        {
            if (arr == null || (index + 7) > arr.Length)
                return null;
            return new DateTime(BitConverter.ToInt16(arr, index), arr[index + 2], arr[index + 3], arr[index + 4], arr[index + 5], arr[index + 6]);
        }
        /// <summary>
        /// Inverse of ByteToDate: the year keeps its low two bytes and each other part its low
        /// byte, in the same seven-byte order; a null date gives null.
        /// </summary>
        private byte[] DateToByte(DateTime? date)
        {
            if (!date.HasValue)
                return null;
            return new byte[]
            {
                BitConverter.GetBytes(date.Value.Year)[0],
                BitConverter.GetBytes(date.Value.Year)[1],
                BitConverter.GetBytes(date.Value.Month)[0],
                BitConverter.GetBytes(date.Value.Day)[0],
                BitConverter.GetBytes(date.Value.Hour)[0],
                BitConverter.GetBytes(date.Value.Minute)[0],
                BitConverter.GetBytes(date.Value.Second)[0],
            };
        }

        private string ByteToString(byte[] arr)
        {
            return ByteToString(arr, 0, arr.Length);
        }
        /// <summary>
        /// Decodes with code page 866 and drops every zero byte in the range, not only trailing
        /// padding. It stops early at the end of the array. Null or empty input, or a negative
        /// index or length, gives an empty string.
        /// </summary>
        private string ByteToString(byte[] arr, int index, int length)
        {
            if (arr == null || arr.Length == 0 || (index < 0) || (length < 0))
                return "";
            // Registering the provider makes code page 866 available on .NET Core and later, where
            // only a few encodings are built in; this runs on every call.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(866);
            List<byte> list = new List<byte>();
            for (int i = index; i < index + length; i++)
            {
                if (i >= arr.Length)
                    break;
                if (arr[i] == 0)
                    continue;
                list.Add(arr[i]);
            }
            return enc.GetString(list.ToArray());
        }
        /// <summary>
        /// Builds a fixed-width field. len is size when one is given, otherwise the string length
        /// plus one; a null or empty string with no size gives an empty array.
        /// </summary>
        private byte[] StringToByte(uint? size = null, string str = null)
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(866);
            uint len = (size ?? ((!String.IsNullOrEmpty(str)) ? (uint)(str.Length + 1) : 0));
            byte[] strArr = (String.IsNullOrEmpty(str) ? Array.Empty<byte>() : enc.GetBytes(str));
            byte[] ret = new byte[len];
            for (int i = 0; i < ret.Length; i++)
                ret[i] = (byte)(((i != (ret.Length - 1)) && (i < strArr.Length)) ? strArr[i] : 0);
            return ret;
        }


        public byte[] PaspByte
        {
            get {
                List<byte> list = new List<byte>();
                /*
                 *  1 byte - true/false - содержит паспорт
                 *  1 byte - numVDP
                 *  7 byte - dStart
                 *  7 byte - dEnd
                 *                  1 byte - true/false - содержит паспорт
                 *                  4 byte - kod_npl  
                 *                  12 byte - nplav  
                 *                  11 byte - rm  
                 *                  101 byte - splav  
                 *                  51 byte - iS  
                 *                  2 byte - notd  
                 *                  2 byte - vessl  
                 *                  2 byte - diam  
                 *                  2 byte - prpl  
                 *                  9 byte - tin 
                 *                  9 byte - dzap 
                 *                  2 byte - dlog  
                 *                  2 byte - last  
                 *                  2 byte - dlper  
                 *                  51 byte - nazn
                 *                  2 byte - kompl  
                 *                  2 byte - izl  
                 *                  4 byte - robm  
                 *                  4 byte - rizol  
                 *                  2 byte - dkr  
                 *                  51 byte - nkon 
                 *                  6 byte - pos 
                 *                  51 byte - ukaz 
                 *                  51 byte - zakaz 
                 *                  51 byte - kat 
                 *                  3 byte - pril 
                 *                  1023 byte - rezerved 
                 */
                list.Add((byte)(HasData ? 1 : 0));
                // Without a number and both dates, the record is just the single 0 flag byte.
                if (!HasData) return list.ToArray();
                // numVDP.Value and both date conversions cannot see null here, because HasData
                // checked all three.
                list.Add(numVDP.Value);
                list.AddRange(DateToByte(dStart));
                list.AddRange(DateToByte(dEnd));
                // The header so far is 1 + 1 + 7 + 7 + 1 = 17 bytes, which is the whole record
                // when there is no passport.
                list.Add((byte)(hasPasport ? 1 : 0));
                if (!hasPasport) return list.ToArray();
                // Numbers are written in the machine's byte order by BitConverter. The full record
                // with a passport is 17 + 1512 = 1529 bytes.
                list.AddRange(BitConverter.GetBytes(kod_npl));
                list.AddRange(StringToByte(12, nplav));
                list.AddRange(StringToByte(11, rm));
                list.AddRange(StringToByte(101, splav));
                list.AddRange(StringToByte(51, iS));
                list.AddRange(BitConverter.GetBytes(notd));
                list.AddRange(BitConverter.GetBytes(vessl));
                list.AddRange(BitConverter.GetBytes(diam));
                list.AddRange(BitConverter.GetBytes(prpl));
                list.AddRange(StringToByte(9, tin));
                list.AddRange(StringToByte(9, dzap));
                list.AddRange(BitConverter.GetBytes(dlog));
                list.AddRange(BitConverter.GetBytes(last));
                list.AddRange(BitConverter.GetBytes(dlper));
                list.AddRange(StringToByte(51, nazn));
                list.AddRange(BitConverter.GetBytes(kompl));
                list.AddRange(BitConverter.GetBytes(izl));
                list.AddRange(BitConverter.GetBytes(robm));
                list.AddRange(BitConverter.GetBytes(rizol));
                list.AddRange(BitConverter.GetBytes(dkr));
                list.AddRange(StringToByte(51, nkon));
                list.AddRange(StringToByte(6, pos));
                list.AddRange(StringToByte(51, ukaz));
                list.AddRange(StringToByte(51, zakaz));
                list.AddRange(StringToByte(51, kat));
                list.AddRange(StringToByte(3, pril));
                list.AddRange(StringToByte(1023, rezerved));
                return list.ToArray();
            }
            set {
                // i is the read offset. A field is read only if it fits whole, and a short array
                // stops at that field, so that field and every later one keep their earlier
                // values.
                int i = 0;
                if (value == null) return;
                // A null array or a first byte other than 1 returns without changing anything, so
                // values from an earlier record remain.
                if (value.Length < (i + 1) || (value[i] != 1)) return;
                i++;
                if (value.Length < (i + 1)) return;
                numVDP = value[i];
                i++;
                if (value.Length < (i + 7)) return;
                dStart = ByteToDate(value, i);
                i += 7;
                if (value.Length < (i + 7)) return;
                dEnd = ByteToDate(value, i);
                i += 7;

                // hasPasport is cleared only here; the passport fields themselves keep their
                // earlier values.
                if (value.Length < (i + 1) || (value[i] != 1))
                {
                    hasPasport = false;
                    return;
                }
                hasPasport = true;
                i++;
                if (value.Length < (i + 4))
                    return;
                kod_npl = BitConverter.ToInt32(value, i);
                i += 4;
                if (value.Length < (i + 12))
                    return;
                // Strings come back with zero bytes removed, so the padding written by
                // StringToByte does not survive a round trip.
                nplav = ByteToString(value, i, 12);
                i += 12;
                if (value.Length < (i + 11))
                    return;
                rm = ByteToString(value, i, 11);
                i += 11;
                if (value.Length < (i + 101))
                    return;
                splav = ByteToString(value, i, 101);
                i += 101;
                if (value.Length < (i + 51))
                    return;
                iS = ByteToString(value, i, 51);
                i += 51;
                if (value.Length < (i + 2))
                    return;
                notd = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 2))
                    return;
                vessl = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 2))
                    return;
                diam = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 2))
                    return;
                prpl = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 9))
                    return;
                tin = ByteToString(value, i, 9);
                i += 9;
                if (value.Length < (i + 9))
                    return;
                dzap = ByteToString(value, i, 9);
                i += 9;
                if (value.Length < (i + 2))
                    return;
                dlog = BitConverter.ToInt16(value, i);
                i += 2;
                if (value.Length < (i + 2))
                    return;
                last = BitConverter.ToInt16(value, i);
                i += 2;
                if (value.Length < (i + 2))
                    return;
                dlper = BitConverter.ToInt16(value, i);
                i += 2;
                if (value.Length < (i + 51))
                    return;
                nazn = ByteToString(value, i, 51);
                i += 51;
                if (value.Length < (i + 2))
                    return;
                kompl = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 2))
                    return;
                izl = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 4))
                    return;
                robm = BitConverter.ToSingle(value, i);
                i += 4;
                if (value.Length < (i + 4))
                    return;
                rizol = BitConverter.ToSingle(value, i);
                i += 4;
                if (value.Length < (i + 2))
                    return;
                dkr = BitConverter.ToUInt16(value, i);
                i += 2;
                if (value.Length < (i + 51))
                    return;
                nkon = ByteToString(value, i, 51);
                i += 51;
                if (value.Length < (i + 6))
                    return;
                pos = ByteToString(value, i, 6);
                i += 6;
                if (value.Length < (i + 51))
                    return;
                ukaz = ByteToString(value, i, 51);
                i += 51;
                if (value.Length < (i + 51))
                    return;
                zakaz = ByteToString(value, i, 51);
                i += 51;
                if (value.Length < (i + 51))
                    return;
                kat = ByteToString(value, i, 51);
                i += 51;
                if (value.Length < (i + 3))
                    return;
                pril = ByteToString(value, i, 3);
                i += 3;
                if (value.Length < (i + 1023))
                    return;
                rezerved = ByteToString(value, i, 1023);
                i += 1023;
            }
        }
        /// <summary>
        /// All three header values are required; the getter writes its first flag byte from this.
        /// </summary>
        public bool HasData => (numVDP.HasValue && dStart.HasValue && dEnd.HasValue);
        public byte? numVDP = null;
        public DateTime? dStart = null;
        public DateTime? dEnd = null;
        public bool hasPasport = false;
        public int kod_npl = 0;
        public string nplav = null;
        public string rm = null;
        public string splav = null;
        public string iS = null;
        public ushort notd = 0;
        public ushort vessl = 0;
        public ushort diam = 0;
        public ushort prpl = 0;
        public string tin = null;
        public string dzap = null;
        public Int16 dlog = 0;
        public Int16 last = 0;
        public Int16 dlper = 0;
        public string nazn = null;
        public ushort kompl = 0;
        public ushort izl = 0;
        public float robm = 0;
        public float rizol = 0;
        public ushort dkr = 0;
        public string nkon = null;
        public string pos = null;
        public string ukaz = null;
        public string zakaz = null;
        public string kat = null;
        public string pril = null;
        public string rezerved = null;
    }
    /// <summary>
    /// A value type: the copies returned by ListServers do not change the entries stored in
    /// STPClient's list.
    /// </summary>
    public struct server
    {
        public string name;
        public string ip;
        public int port;
        public string dir;
        /// <summary>
        /// Assigns the name "default", which is also the name Config uses for entries that have
        /// none.
        /// </summary>
        public server(string Ip, int Port, string Dir)
        {
            name = "default";
            ip = Ip;
            port = Port;
            dir = Dir;
        }
        public server(string Name, string Ip, int Port, string Dir)
        {
            name = Name;
            ip = Ip;
            port = Port;
            dir = Dir;
        }
    }
}
