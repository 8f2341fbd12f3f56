/*
 * Stores and looks up byte files under data/data/YYYY/MM/DD in the working directory, with the
 * folder taken from DateAndTime and the file name from Name. Each action parses the untyped body
 * with Json.NET, rejects bad input, keeps the resolved path inside the day folder, and answers any
 * exception with Status false.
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
    public class DataController : ControllerBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Проверка наличия файла в БД
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("check")]
        public DataCheckClient Check([FromBody] object value)
        {
            try
            {
                // A missing DateAndTime stays DateTime.MinValue, so the lookup goes to folder
                // 0001/01/01. A null body or a null parse result throws and falls through to the
                // catch.
                DataCheckApi api = JsonConvert.DeserializeObject<DataCheckApi>(value.ToString());
                if (!api.Status || string.IsNullOrEmpty(api.Name))
                {
                    log.Warn($"Wrong answer.");
                    return new DataCheckClient();
                }

                // Example: DateAndTime 2021-03-07 gives <cwd>/data/data/2021/03/07. The D2 padding
                // keeps months and days two digits wide, so Create and Check build the same path.
                string dayDir = Path.Combine(Directory.GetCurrentDirectory(), "data", "data", api.DateAndTime.Year.ToString("D4"), api.DateAndTime.Month.ToString("D2"), api.DateAndTime.Day.ToString("D2"));
                string filePath = Path.Combine(dayDir, api.Name);
                // Rejects names such as "../x" or an absolute path, which Path.Combine would let
                // escape the day folder.
                if (!IsInsideFolder(dayDir, filePath))
                {
                    log.Warn($"Wrong answer.");
                    return new DataCheckClient();
                }
                log.Info($"Search data: " + filePath);
                if (!System.IO.File.Exists(filePath))
                {
                    log.Info($"Data not exist: " + filePath);
                    return new DataCheckClient()
                    {
                        Status = true,
                        Exist = false,
                        DataSize = 0,
                    };
                }
                // The file is read whole, and only its length is reported back.
                byte[] data = System.IO.File.ReadAllBytes(filePath);
                log.Info($"Send data size: " + data.Length.ToString() + " | " + filePath);
                return new DataCheckClient()
                {
                    Status = true,
                    Exist = true,
                    DataSize = ((ulong)data.Length)
                };
            }
            catch (Exception ex)
            {
                log.Warn(ex);
                return new DataCheckClient();
            }
        }

        /// <summary>
        /// Создать данные в БД
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [DisableRequestSizeLimit]
        [HttpPost]
        [Route("create")]
        public DataCreateClient Create([FromBody] object value)
        {
            try
            {
                DataCreateApi api = JsonConvert.DeserializeObject<DataCreateApi>(value.ToString());
                // A null Struct throws here and is answered by the catch with Status false.
                if (!api.Status || string.IsNullOrEmpty(api.Name) || api.Struct.Length == 0)
                {
                    log.Warn($"Wrong answer.");
                    return new DataCreateClient();
                }

                string userDir = Path.Combine(Directory.GetCurrentDirectory(), "data", "data", api.DateAndTime.Year.ToString("D4"), api.DateAndTime.Month.ToString("D2"), api.DateAndTime.Day.ToString("D2"));
                string filePath = Path.Combine(userDir, api.Name);
                if (!IsInsideFolder(userDir, filePath))
                {
                    log.Warn($"Wrong answer.");
                    return new DataCreateClient();
                }
                if(!Directory.Exists(userDir))
                {
                    Directory.CreateDirectory(userDir);
                }
                // An existing file of the same name is overwritten.
                System.IO.File.WriteAllBytes(filePath, api.Struct);
                log.Info($"Save data: " + filePath);

                return new DataCreateClient()
                {
                    Status = true,
                };
            }
            catch (Exception ex)
            {
                log.Warn(ex);
                return new DataCreateClient();
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires the file to sit strictly below the
        /// folder. The trailing separator stops a sibling such as 07b from matching 07, a name
        /// resolving to the folder itself fails, and the ordinal comparison makes case differences
        /// count.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
    }
}
