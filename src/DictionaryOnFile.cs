/*
 * Keeps key-to-value pairs in memory, loaded from a text file of key=value lines when an instance
 * is built, and writes them back on Flush or Dispose. Set and Delete change only memory and mark
 * the instance dirty. Flush re-reads the file under a lock shared by every instance, merges it in,
 * removes deleted keys and rewrites the whole file. SetAndFlush wraps one Set in a short-lived
 * instance so that a single key is saved at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Resources;
using System.Net.NetworkInformation;
using System.Xml.Linq;

//Windows Sync Framework
using Microsoft.Synchronization;
using Microsoft.Synchronization.Files;
using System.Windows.Forms;
using System.Windows;

namespace RalveLix
{
    public class DictionaryOnFile : IDisposable
    {
        string fileName = string.Empty;
        Dictionary<string, object> dict = new Dictionary<string, object>();
        /// <summary>
        /// Holds keys removed since loading so Flush can drop them after its merge. Set takes a key
        /// back out, so a re-added key is written.
        /// </summary>
        HashSet<string> deletedKeys = new HashSet<string>();
        public DictionaryOnFile(string fileName)
        {
            this.fileName = fileName;
            RefreshFromFile(this.fileName, dict);
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Flush();
        }

        #endregion

        private bool isDirty = false;
        /// <summary>
        /// The using block's Dispose calls Flush, so the file is read twice: once in the
        /// constructor and once in Flush.
        /// </summary>
        public static void SetAndFlush(string fileName, string key, string value)
        {
            using (DictionaryOnFile file = new DictionaryOnFile(fileName))
            {
                file.Set(key, value);
            }
        }
        public void Flush()
        {
            // An instance that was only read never writes the file.
            if (isDirty == false)
                return;

            lock (myLock)
            {
                // The merge only adds keys that are not yet in memory. In-memory values therefore
                // win over the file, and entries other instances wrote since loading are kept. A
                // key removed with Delete is dropped again after the merge.
                RefreshFromFile(fileName, dict); // Read previous entries
                foreach (string key in deletedKeys)
                {
                    dict.Remove(key);
                }
                IList<string> fileLines = new List<string>();
                foreach (var item in dict)
                {
                    // Keys and values are trimmed and written with ToString, and they load back as
                    // strings. For example, Set("k", 5) writes "k=5", and Get("k") on a fresh
                    // instance returns "5".
                    string line = string.Format("{0}={1}", item.Key.Trim(), item.Value.ToString().Trim());
                    fileLines.Add(line);
                }
                File.WriteAllLines(fileName, fileLines);
            }
        }
        static object myLock = new object();

        public void Set(string key, object value)
        {
            if (value == null)
                value = string.Empty;
            deletedKeys.Remove(key);

            if (dict.ContainsKey(key) == false)
            {
                dict.Add(key, value);
            }
            else
            {
                dict.Remove(key);
                dict.Add(key, value);
            }
            isDirty = true;
        }
        public void Delete(string key)
        {
            if (dict.ContainsKey(key))
            {
                dict.Remove(key);
                deletedKeys.Add(key);
                isDirty = true;
            }
        }
        public object Get(string key, object defaultValue = null)
        {
            if (dict.ContainsKey(key))
                return dict[key];
            else
            {
                // A null default makes the key required. Get("x") throws when "x" is missing,
                // while Get("x", "") returns "".
                if (defaultValue == null)
                    throw new Exception(string.Format("Key: {0} no found.", key));

                return defaultValue;
            }
        }
        void RefreshFromFile(string fileName, Dictionary<string, object> existingDict)
        {
            // Get from File.
            if (File.Exists(fileName))
            {
                IEnumerable<string> lines = File.ReadLines(fileName);
                foreach (var item in lines)
                {
                    // The line splits at its first '=', so a value may hold '='. A line with no
                    // '=' makes arr[1] throw.
                    string[] arr = item.Split(new char[] { '=' }, 2);
                    // Keys already present are left alone, so memory wins over the file, and if a
                    // key repeats in the file its earliest line is kept.
                    if (existingDict.ContainsKey(arr[0].Trim()) == false)
                    {
                        existingDict.Add(arr[0].Trim(), arr[1].Trim());
                    }
                }
            }

        }
    }
}
