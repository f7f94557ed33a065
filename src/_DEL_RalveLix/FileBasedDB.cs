using System;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Resources;
using System.Net.NetworkInformation;

//Windows Sync Framework
using Microsoft.Synchronization;
using Microsoft.Synchronization.Files;
using System.Windows.Forms;
using System.Windows;

namespace _DEL_RalveLix
{
    /// <summary>
    /// Line-based key=value file that is read on every call with no caching. Keys match whole
    /// and case-insensitively; a value may hold '='.
    /// </summary>
    public class FileBasedDB
    {
        string fileName = string.Empty;

        public FileBasedDB(string fileName)
        {
            this.fileName = fileName;
        }
        static object myLock = new object();
        public void Write(string key, string value)
        {
            lock (myLock)
            {
                // The Read check and the rewrite both run under the static lock, so two Write
                // calls in this process cannot both append the same new key.
                if (Read(key) == null)
                {
                    // new entry
                    File.AppendAllLines(fileName, new string[] { string.Format("{0}={1}", key, value) });
                }
                else
                {
                    // Update existing
                    string[] allLines = File.ReadAllLines(fileName);
                    for (int i = 0; i < allLines.Length; i++)
                    {
                        string item = allLines[i];
                        // The key and its '=' must match, so for key "a" a line "ab=..." is not
                        // updated. Only the first matching line changes.
                        if (item.ToLower().StartsWith(key.ToLower() + "="))
                        {
                            //found
                            string[] arr = item.Split(new char[] { '=' }, 2);
                            arr[1] = value.Trim();
                            allLines[i] = string.Join("=", arr).Trim();
                            break;
                        }
                    }

                    File.WriteAllLines(fileName, allLines);
                }
            }
        }
        public string Read(string key)
        {
            if (File.Exists(fileName) == false)
                return null;
            // Under the same lock as Write, so a Write rewriting the file is not read halfway.
            lock (myLock)
            {
                // The same key rule as Write. Taking First means the earliest matching line in
                // the file wins.
                var srcFiles = from line in File.ReadLines(fileName)
                               where line.ToLower().StartsWith(key.ToLower() + "=")
                               select line;

                if (srcFiles.Count() > 0)
                {
                    string resultLine = srcFiles.First();
                    string[] arr = resultLine.Split(new char[] { '=' }, 2);

                    return arr[1];
                }
                else
                    return null;
            }
        }
    }
}
