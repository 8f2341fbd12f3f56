/*
 * Holds shared static state for file work: a temp folder path under the working directory and one
 * list of strings.
 */
using System;
using System.Collections.Generic;

using System.Net.Sockets;

using System.IO;
using System.Security.Cryptography;

using Newtonsoft.Json;
using NLog;

using _mySchema = System.Collections.Generic.Dictionary<string, object>;

namespace DataClient
{
    internal static class FileClient
    {
        /// <summary>
        /// Computed once when the class is first initialized, so later changes to the current
        /// directory do not change this path.
        /// </summary>
        private static string tmpDir = Path.Combine(Environment.CurrentDirectory, "temp");
        private static List<string> block = new List<string>();
    }
}
