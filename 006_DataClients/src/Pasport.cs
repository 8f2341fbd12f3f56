/*
 * Decodes a fixed-layout binary record into public fields and formats them as text. Setting
 * byteArr reads the fields in order at fixed offsets. The two date blocks go through the
 * write-only time_start_byte and time_end_byte setters and then into byte_to_date. Text fields are
 * decoded with code page 866. Parsing stops early on a short array or a missing passport flag.
 * ToString prints the same fields in the same order.
 */
using System;
using System.Linq;
using System.Text;

namespace DataClients
{
    public class Pasport
    {
        /// <summary>
        /// Both times start as the construction moment and keep that value unless a 7-byte date
        /// block is parsed.
        /// </summary>
        public DateTime time_start = DateTime.Now;
        public DateTime time_end = DateTime.Now;

        public Byte numVDP;

        /// <summary>
        /// Set only when the flag byte at offset 15 equals exactly 1. When it is false, nothing
        /// from offset 16 on is read.
        /// </summary>
        public bool have_pasport;

        public Int32 kod_npl;
        public string nplav = "";
        public string rm = "";
        public string splav = "";
        public string _is = "";

        public UInt16 notd;
        public UInt16 vessl;
        public UInt16 diam;
        public UInt16 prpl;
        public string tin = "";
        public string dzap = "";
        public Int16 dlog;
        public Int16 last;
        public Int16 dlper;

        public string nazn = "";

        public UInt16 kompl;
        public UInt16 izl;
        public float robm;
        public float rizol;

        public UInt16 dkr;
        public string nkon = "";
        public string pos = "";
        public string ukaz = "";
        public string zakaz = "";
        public string kat = "";
        public string pril = "";

        public string rezerved = "";

        /// <summary>
        /// Write-only: the bytes are not kept, only the DateTime built from them.
        /// </summary>
        public byte[] time_start_byte {
            set {
                time_start = byte_to_date(value);
            }
        }
        public byte[] time_end_byte {
            set {
                time_end = byte_to_date(value);
            }
        }
        /// <summary>
        /// Reads the year from bytes 0 and 1 with BitConverter, so in machine byte order. Bytes 2
        /// to 6 give month, day, hour, minute and second. With fewer than 7 bytes it returns the
        /// current time. Out-of-range parts, such as a month of 0, make the DateTime constructor
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private DateTime byte_to_date(byte[] a)
        {
            if (a.Length >= 7)
                return new DateTime(BitConverter.ToUInt16(a, 0), a[2],
                                    a[3], a[4], a[5], a[6]);
            else
                return DateTime.Now;
        }

        /// <summary>
        /// Walks the array with a running index and checks before each field that enough bytes
        /// remain. On the first short field it returns. Fields from that point keep whatever values
        /// they already had, which are the defaults on a new object or earlier values if byteArr is
        /// set again.
        /// </summary>
        public byte[] byteArr {
            set
            {
                // Offsets: numVDP 0, time_start 1 to 7, time_end 8 to 14, flag 15, kod_npl 16. The
                // strings nplav, rm, splav and _is start at 20, 32, 43 and 144.
                int index = 0;
                if (value.Length < index + 1)
                    return;
                numVDP = value[index];
                index++;

                if (value.Length < index + 7)
                    return;
                // A fresh 7-byte buffer is taken for each date, so the two dates never share an
                // array.
                byte[] mas = new byte[7];
                Array.Copy(value, index, mas, 0, 7);
                time_start_byte = mas;
                index += 7;

                if (value.Length < index + 7) 
                    return;
                mas = new byte[7];
                Array.Copy(value, index, mas, 0, 7);
                time_end_byte = mas;
                index += 7;

                if (value.Length < index + 1)
                    return;
                // A record without a passport ends here after 16 bytes. Its passport fields keep
                // their prior values.
                have_pasport = value[index] == 1;
                index++;
                if (!have_pasport)
                    return;

                if (value.Length < index + 4)
                    return;
                // BitConverter reads numbers in machine byte order, so on common little-endian
                // machines the low byte comes first.
                kod_npl = BitConverter.ToInt32(value, index);
                index += 4;

                // On .NET Core, code page 866 is available only after this provider is registered.
                // Without it, GetEncoding(866) throws.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var encoding = Encoding.GetEncoding(866);

                if (value.Length < index + 12)
                    return;
                // Strings are cut at fixed widths and not trimmed. Padding bytes, including zeros,
                // stay in the text as characters.
                nplav = encoding.GetString(value, index, 12);
                index += 12;

                if (value.Length < index + 11)
                    return;
                rm = encoding.GetString(value, index, 11);
                index += 11;

                if (value.Length < index + 101)
                    return;
                splav = encoding.GetString(value, index, 101);
                index += 101;

                if (value.Length < index + 51)
                    return;
                _is = encoding.GetString(value, index, 51);
                index += 51;

                if (value.Length < index + 2)
                    return;
                // The four ushort fields start at offsets 195, 197, 199 and 201.
                notd = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 2)
                    return;
                vessl = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 2)
                    return;
                diam = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 2)
                    return;
                prpl = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 9)
                    return;
                // tin and dzap are 9 bytes each, at offsets 203 and 212. They are followed by the
                // shorts dlog, last and dlper at 221, 223 and 225.
                tin = encoding.GetString(value, index, 9);
                index += 9;

                if (value.Length < index + 9)
                    return;
                dzap = encoding.GetString(value, index, 9);
                index += 9;

                if (value.Length < index + 2)
                    return;
                dlog = BitConverter.ToInt16(value, index);
                index += 2;

                if (value.Length < index + 2)
                    return;
                last = BitConverter.ToInt16(value, index);
                index += 2;

                if (value.Length < index + 2)
                    return;
                dlper = BitConverter.ToInt16(value, index);
                index += 2;

                if (value.Length < index + 51)
                    return;
                // nazn begins at offset 227. kompl and izl follow at 278 and 280.
                nazn = encoding.GetString(value, index, 51);
                index += 51;

                if (value.Length < index + 2)
                    return;
                kompl = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 2)
                    return;
                izl = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 4)
                    return;
                // robm and rizol are 4-byte single-precision floats at offsets 282 and 286.
                robm = BitConverter.ToSingle(value, index);
                index += 4;

                if (value.Length < index + 4)
                    return;
                rizol = BitConverter.ToSingle(value, index);
                index += 4;

                if (value.Length < index + 2)
                    return;
                dkr = BitConverter.ToUInt16(value, index);
                index += 2;

                if (value.Length < index + 51)
                    return;
                // nkon starts at 292, pos at 343, ukaz at 349, zakaz at 400, kat at 451 and pril
                // at 502.
                nkon = encoding.GetString(value, index, 51);
                index += 51;

                if (value.Length < index + 6)
                    return;
                pos = encoding.GetString(value, index, 6);
                index += 6;

                if (value.Length < index + 51)
                    return;
                ukaz = encoding.GetString(value, index, 51);
                index += 51;

                if (value.Length < index + 51)
                    return;
                zakaz = encoding.GetString(value, index, 51);
                index += 51;

                if (value.Length < index + 51)
                    return;
                kat = encoding.GetString(value, index, 51);
                index += 51;

                if (value.Length < index + 3)
                    return;
                pril = encoding.GetString(value, index, 3);
                index += 3;

                // A reserved tail of 1023 bytes; a full record with a passport is 1528 bytes.
                if (value.Length < index + 1023)
                    return;
                rezerved = encoding.GetString(value, index, 1023);
                index += 1023;
            }
        }

        /// <summary>
        /// Builds one "label:\ttab value" line per field, each ending in '\n'. Numbers and dates
        /// are formatted with the current culture, so the text varies by locale.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("numVDP:\t");
            sb.Append(numVDP);
            sb.Append('\n');
            sb.Append("tStart:\t");
            sb.Append(time_start.ToString());
            sb.Append('\n');
            sb.Append("tEnd:\t");
            sb.Append(time_end.ToString());
            sb.Append('\n');
            sb.Append("Check:\t");
            sb.Append(have_pasport.ToString());
            sb.Append('\n');
            // Without a passport only the first four lines are written, matching the point where
            // byteArr stops reading.
            if (have_pasport == false)
            {
                return sb.ToString();
            }
            sb.Append("knpl:\t");
            sb.Append(kod_npl);
            sb.Append('\n');
            sb.Append("nplav:\t");
            sb.Append(nplav);
            sb.Append('\n');
            sb.Append("rm:\t");
            sb.Append(rm);
            sb.Append('\n');
            sb.Append("splav:\t");
            sb.Append(splav);
            sb.Append('\n');
            sb.Append("_is:\t");
            sb.Append(_is);
            sb.Append('\n');
            sb.Append("notd:\t");
            sb.Append(notd);
            sb.Append('\n');
            sb.Append("vessl:\t");
            sb.Append(vessl);
            sb.Append('\n');
            sb.Append("diam:\t");
            sb.Append(diam);
            sb.Append('\n');
            sb.Append("prpl:\t");
            sb.Append(prpl);
            sb.Append('\n');
            sb.Append("tin:\t");
            sb.Append(tin);
            sb.Append('\n');
            sb.Append("dzap:\t");
            sb.Append(dzap);
            sb.Append('\n');
            sb.Append("dlog:\t");
            sb.Append(dlog);
            sb.Append('\n');
            sb.Append("last:\t");
            sb.Append(last);
            sb.Append('\n');
            sb.Append("dlper:\t");
            sb.Append(dlper);
            sb.Append('\n');
            sb.Append("nazn:\t");
            sb.Append(nazn);
            sb.Append('\n');
            sb.Append("kompl:\t");
            sb.Append(kompl);
            sb.Append('\n');
            sb.Append("izl:\t");
            sb.Append(izl);
            sb.Append('\n');
            sb.Append("robm:\t");
            sb.Append(robm);
            sb.Append('\n');
            sb.Append("rizol:\t");
            sb.Append(rizol);
            sb.Append('\n');
            sb.Append("dkr:\t");
            sb.Append(dkr);
            sb.Append('\n');
            sb.Append("nkon:\t");
            sb.Append(nkon);
            sb.Append('\n');
            sb.Append("pos:\t");
            sb.Append(pos);
            sb.Append('\n');
            sb.Append("ukaz:\t");
            sb.Append(ukaz);
            sb.Append('\n');
            sb.Append("zakaz:\t");
            sb.Append(zakaz);
            sb.Append('\n');
            sb.Append("kat:\t");
            sb.Append(kat);
            sb.Append('\n');
            sb.Append("pril:\t");
            sb.Append(pril);
            sb.Append('\n');
            sb.Append("rezerv:\t");
            sb.Append(rezerved);
            sb.Append('\n');

            return sb.ToString();
        }
    }
}
