/*
 * Manages a "temp" folder under the current working directory. A background loop removes files
 * there once they are more than five minutes old, by creation time, unless their name is on a
 * protect list. Every public method first makes sure that loop is running, so using any of them
 * starts the cleanup. The protect list is shared between callers and the loop, and all reads and
 * writes of it go through a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SupportClasses;

namespace DataClients
{
    public static class TempDir
    {

        /// <summary>
        /// Separator used both to build paths and to split a full path into its file name.
        /// </summary>
        static readonly char split = _Directory.Slash;
        static string dir = Directory.GetCurrentDirectory() + split + "temp";
        /// <summary>
        /// Holds bare file names, not paths. Matching uses ordinary case-sensitive string equality.
        /// </summary>
        static List<string> protect = new List<string>();

        static Task checkTask = null;


        /// <summary>
        /// Never returns. Each pass recreates the folder if it is missing, so GetFiles has a
        /// directory to read, then sleeps before the next pass.
        /// </summary>
        private static async Task CheckDir()
        {       
            while (true)
            {
                Directory.CreateDirectory(dir);
                var paths = Directory.GetFiles(dir);
                foreach (var path in paths)
                {
                    // Takes the part after the last separator so it can be matched against the
                    // bare names in the protect list.
                    var name = path.Split(split).Last();
                    if (!IsProtect(name))
                    {
                        if(File.GetCreationTime(path) < DateTime.Now.AddMinutes(-5))
                        {
                            // A file still open elsewhere is left for a later pass.
                            try { File.Delete(path); } catch (IOException) { }
                        }
                    }
                }
                // Five minutes, in milliseconds.
                await Task.Delay(5 * 60 * 1000);
            }
        }
        /// <summary>
        /// Starts the loop only on the first call. Later calls see a non-null task and do nothing.
        /// </summary>
        public static void StartCheckDir()
        {
            if(checkTask == null)
            {
                checkTask = Task.Run(() => CheckDir());
            }
        }
        
        /// <summary>
        /// Returns true only when the name was newly added. For a name already listed it returns
        /// false and changes nothing.
        /// </summary>
        public static bool AddProtect(string name)
        {
            StartCheckDir();
            lock (protect)
            {
                if (!protect.Contains(name))
                {
                    protect.Add(name);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true only when the name was on the list and has been removed. After removal, the
        /// file becomes eligible for deletion once it is old enough.
        /// </summary>
        public static bool RemoveProtect(string name)
        {
            StartCheckDir();
            lock (protect)
            {
                if (protect.Contains(name))
                {
                    protect.Remove(name);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The folder is created by the background loop, which runs asynchronously. The returned
        /// path may not exist yet right after the first call.
        /// </summary>
        public static string GetTempDirectory()
        {
            StartCheckDir();
            return dir;
        }
        public static bool IsProtect(string name)
        {
            StartCheckDir();
            lock (protect)
                return protect.Contains(name);
        }
        /// <summary>
        /// A file counts as present only while it is under five minutes old; an expired unprotected
        /// file is deleted here at once, without waiting for the sweep, a protected one is kept.
        /// </summary>
        public static bool IsExist(string name)
        {
            StartCheckDir();
            if (File.Exists(dir + split + name))
            {                
                // Newer than five minutes counts as present whether or not the file is protected.
                if (File.GetCreationTime(dir + split + name) > DateTime.Now.AddMinutes(-5))
                {
                    return true;
                }
                if (!IsProtect(name))
                    File.Delete(dir + split + name);
            }            
            return false;
        }
    }
}
