/*
 * Pairs a timestamp with an array of bytes that may each be null.
 */
using System;

namespace DataClients
{
    public class ByteMatrix
    {
        public DateTime time;
        public Byte?[] matrix;
    }
}
