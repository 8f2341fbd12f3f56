/*
 * Holds one timestamped value, stored as text, under a ushort id.
 */
using System;

namespace DataClients
{
    public class IshData
    {
        public DateTime time;
        public ushort id;
        public string value;
    }
}
