using System;

namespace DataClients
{    
    /// <summary>
    /// A process stage with its start and end times.
    /// </summary>
    public class TechCycle
    {
        /// <summary>
        /// Numbers are fixed by the stored data, so values must not be renumbered; codes 3, 4 and
        /// 18 to 24 have no member.
        /// </summary>
        public enum Operation: ushort
        {
            end_tech_cycle = 0,
            unloading_loading = 1,
            vacuum_welding = 2,
            welding = 5,
            cooling_welding = 6,
            looking_welding = 7,
            vacuum_melting = 8,
            breeding_bathtub = 9,
            melting = 10,
            VUR = 11,
            cooling_ingot = 12,
            unloading_kit = 13,
            vacuum_reflow = 14,
            reflow = 15,
            cooling_reflow = 16,
            overflow_metal = 17,
            check_protection = 25,
        }          
        public DateTime start;        
        public DateTime end;        
        public Operation index;
    }
}
