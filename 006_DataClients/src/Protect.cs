/*
 * Holds one timestamped 32-bit value for an integer id.
 */
using System;

namespace DataClients
{
    public class Protect
    {
        public DateTime time;
        public int id;
        public Int32 value;
    }
}
