/*
 * Maps discrete channel ids to a byte index, a bit index and an invert flag. The constructor
 * ignores vdp and adds only channel 22, at byte 48, bit 6.
 */
using System;
using System.Collections.Generic;

namespace DataClients
{
    public class DiscretsMatrix
    {
        public Dictionary<Int32, Discret> matrix = new Dictionary<int, Discret>();
        public DiscretsMatrix(int vdp = 0)
        {
            matrix.Add(22, new Discret
            {
                byteId = 48,
                bitId = 6,
                invert = false,
            });
        }
    }
    public class Discret
    {
        public ushort byteId;
        public ushort bitId;
        public bool invert;
    }
}
