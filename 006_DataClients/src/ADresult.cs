/*
 * Holds result series by integer id: analog values as time and nullable double pairs, discrete
 * values as time and nullable boolean pairs.
 */
using System;
using System.Collections.Generic;

namespace DataClients
{
    public class ADresult
    {        
        public Dictionary<Int32, Tuple<DateTime, Double?>[]> an = new Dictionary<int, Tuple<DateTime, Double?>[]>();
        public Dictionary<Int32, Tuple<DateTime, Boolean?>[]> di = new Dictionary<int, Tuple<DateTime, Boolean?>[]>();
    }
}
