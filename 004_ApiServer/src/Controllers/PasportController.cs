/*
 * Stores and checks pasport files under data/pasport/YYYY/MM/DD in the working directory, each
 * named HHmmss-<name>. Create takes both parts from the pasport's dEnd and from its nplav, or from
 * numVDP when nplav is empty. Check rebuilds the same name from DateAndTime and Name, so a client
 * must send the values Create used. Rejections and exceptions give a response with Status false.
 */
using ApiServer.ApiStruct;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using NLog;
using System;
using System.IO;

namespace ApiServer.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class PasportController : ControllerBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();

        [HttpPost]
        [Route("check")]
        public PasportCheckClient Check([FromBody] object value)
        {
            try
            {
                PasportCheckApi api = JsonConvert.DeserializeObject<PasportCheckApi>(value.ToString());
                if (!api.Status || string.IsNullOrEmpty(api.Name))
                {
                    log.Warn($"Wrong answer.");
                    return new PasportCheckClient();
                }

                // Example: 14:05:09 with Name "A1" gives file 140509-A1.
                string pspName = api.DateAndTime.Hour.ToString("D2") + api.DateAndTime.Minute.ToString("D2") + api.DateAndTime.Second.ToString("D2") + "-" + api.Name;
                string dayDir = Path.Combine(Directory.GetCurrentDirectory(), "data", "pasport", api.DateAndTime.Year.ToString("D4"), api.DateAndTime.Month.ToString("D2"), api.DateAndTime.Day.ToString("D2"));
                string filePath = Path.Combine(dayDir, pspName);
                // Rejects names that would resolve outside the day folder, such as ones containing
                // ".." or a rooted path.
                if (!IsInsideFolder(dayDir, filePath))
                {
                    log.Warn($"Wrong answer.");
                    return new PasportCheckClient();
                }
                log.Info($"Search pasport: " + filePath);
                if (!System.IO.File.Exists(filePath))
                {
                    log.Info($"Psport not exist: " + filePath);
                    return new PasportCheckClient()
                    {
                        Status = true,
                        Exist = false,
                        PaspSum = 0,
                    };
                }
                byte[] data = System.IO.File.ReadAllBytes(filePath);
                // PaspSum is the sum of every byte value: bytes 1, 2 and 250 give 253. An empty
                // file gives 0, the same as a missing one, so Exist tells them apart.
                ulong sum = 0;
                foreach (var f in data)
                {
                    sum += f;
                }

                // The logged figure is the byte sum, not the file length.
                log.Info($"Send pasport size: " + sum.ToString() + " | " + filePath);
                return new PasportCheckClient()
                {
                    Status = true,
                    Exist = true,
                    PaspSum = sum
                };
            }
            catch (Exception ex)
            {
                log.Warn(ex);
                return new PasportCheckClient();
            }
        }

        [HttpPost]
        [Route("create")]
        public PasportCreateClient Create([FromBody] object value)
        {
            try
            {
                PasportCreateApi api = JsonConvert.DeserializeObject<PasportCreateApi>(value.ToString());
                // A null dEnd, or a null numVDP when nplav is empty, makes .Value throw below, and
                // the catch answers with Status false.
                if (!api.Status || api.Pasp == null || !api.Pasp.HasData)
                {
                    log.Warn($"Wrong answer.");
                    return new PasportCreateClient();
                }
                // Example: with nplav empty, numVDP 7 and dEnd at 09:30:00, the name is 093000-07.
                string pspName = 
                    api.Pasp.dEnd.Value.Hour.ToString("D2") 
                    + api.Pasp.dEnd.Value.Minute.ToString("D2") 
                    + api.Pasp.dEnd.Value.Second.ToString("D2") + "-"
                    + (string.IsNullOrEmpty(api.Pasp.nplav) ? api.Pasp.numVDP.Value.ToString("D2") : api.Pasp.nplav );

                string userDir = Path.Combine(Directory.GetCurrentDirectory(), "data", "pasport", api.Pasp.dEnd.Value.Year.ToString("D4"), api.Pasp.dEnd.Value.Month.ToString("D2"), api.Pasp.dEnd.Value.Day.ToString("D2"));
                string filePath = Path.Combine(userDir, pspName);
                if (!IsInsideFolder(userDir, filePath))
                {
                    log.Warn($"Wrong answer.");
                    return new PasportCreateClient();
                }
                // CreateDirectory also builds missing year and month folders, and WriteAllBytes
                // overwrites a file with the same name.
                if (!Directory.Exists(userDir))
                {
                    Directory.CreateDirectory(userDir);
                }
                System.IO.File.WriteAllBytes(filePath, api.Pasp.PaspByte);
                log.Info($"Save pasport: " + filePath);

                return new PasportCreateClient()
                {
                    Status = true,
                };
            }
            catch (Exception ex)
            {
                log.Warn(ex);
                return new PasportCreateClient();
            }
        }

        /// <summary>
        /// Same containment test as in DataController: both paths are made absolute, and the file
        /// path must start with the folder plus a separator, compared ordinally.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
    }
}
