/*
 * Builds a table from analog channel id to an Analog entry giving its range, multiplier and byte
 * positions. Entry 13 is added in every case. Entries 0 and 1 are added only when the constructor
 * gets 50.
 */
using System.Collections.Generic;

namespace DataClients
{
    public class AnalogsMatrix
    {
        public Dictionary<int, Analog> matrix = new Dictionary<int, Analog>();

        public AnalogsMatrix(int vdp = 0)
        {
            matrix.Add(13, new Analog
            {
                min = 0,
                max = 1000,
                mul = 0.1,
                byteId = new ushort[] { 26, 27 },
            });
            // Any other value, including the default 0, leaves entry 13 as the only entry.
            if (vdp == 50)
            {
                matrix.Add(0, new Analog
                {
                    min = -10000,
                    max = 10000,
                    mul = 1,
                    byteId = new ushort[] { 0, 1 },
                });
                matrix.Add(1, new Analog
                {
                    min = -10000,
                    max = 10000,
                    mul = 1,
                    byteId = new ushort[] { 2, 3 },
                });
            }
        }
    }

    /// <summary>
    /// Without an initializer, min and max span the whole double range, mul is 1 and byteId is an
    /// empty array.
    /// </summary>
    public class Analog
    {
        public double min = double.MinValue;
        public double max = double.MaxValue;
        public double mul = 1;
        public ushort[] byteId = new ushort[] { };
    }
}
