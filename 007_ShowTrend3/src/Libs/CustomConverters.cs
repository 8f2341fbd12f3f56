/*
 * Helpers that merge two JSON-array texts into one compact array, and turn an exception into its
 * message followed by its stack trace.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ShowTrend3.Libs
{
    public static class CustomConverters
    {
        /// <summary>
        /// list becomes one JSON array with the items of both arrays.
        /// </summary>
        public static void CompareStringBuilder(ref StringBuilder list, StringBuilder more)
        {
            // Both texts must parse as JSON arrays; the items of more follow those of list.
            JArray all = JArray.Parse(list.ToString());
            foreach (JToken item in JArray.Parse(more.ToString()))
                all.Add(item);
            list = new StringBuilder(all.ToString(Formatting.None));
        }

        public static string ExceptionToString(Exception e) => e.Message + Environment.NewLine + e.StackTrace;
    }
}
