using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RalveLix
{
    /// <summary>
    /// One "key=value" pair per line. Keys match without regard to case, and the first match wins.
    /// The lock is static, so writes to every file share it; reads take no lock.
    /// </summary>
    public class FileBasedDB
    {

        static object myLock = new object();
        string fileName = string.Empty;
        public FileBasedDB(string fileName)
        {
            this.fileName = fileName;
        }

        public void Write(string key, string value)
        {
            lock (myLock)
            {
                // A new key is appended with its value untrimmed. An existing key causes the whole
                // file to be rewritten with only the first matching line changed and its value
                // trimmed.
                if (null == Read(key))
                {
                    //No same file entrty exist, create a new one
                    File.AppendAllLines(fileName, new string[] { string.Format("{0}={1}", key, value) });
                }
                else
                {
                    string[] lines = File.ReadAllLines(fileName);
                    for (int index = 0; index < lines.Length; index++)
                    {
                        string line = lines[index];
                        if (line.ToLower().StartsWith(key.ToLower() + "="))
                        {
                            // Splitting into at most two parts keeps any '=' inside the value.
                            string[] keyValue = line.Split(new char[] { '=' }, 2);
                            keyValue[1] = value.Trim();
                            lines[index] = string.Join("=", keyValue).Trim();
                            break;
                        }
                    }
                    File.WriteAllLines(fileName, lines);
                }
            }
        }
        /// <summary>
        /// A missing key or an unparsable value both give null.
        /// </summary>
        public DateTime? ReadDateTime(string key)
        {
            try
            {
                string readValue = Read(key);
                return DateTime.Parse(readValue);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// A missing key or an unparsable value both give 0, so a stored 0 cannot be told apart
        /// from no entry.
        /// </summary>
        public int ReadInt(string key)
        {
            try
            {
                string readValue = Read(key);
                return int.Parse(readValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public string Read(string key)
        {
            // A missing file reads as a missing key.
            if (!File.Exists(fileName))
            {
                return null;
            }
            IEnumerable<string> lines = from line in File.ReadLines(fileName) where line.ToLower().StartsWith(key.ToLower() + "=") select line;
            if (lines.Count() > 0)
            {
                string valuePair = lines.First();
                string[] keyValue = valuePair.Split(new char[] { '=' }, 2);
                return keyValue[1];
            }
            return null;
        }
    }
}
