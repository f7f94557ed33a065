using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace RalveLix
{
    /// <summary>
    /// Builds names in the form "&lt;Month&gt; &lt;day&gt;&lt;suffix&gt; @ &lt;yyyy&gt;", with an
    /// English month name whatever the current culture. A day of 22 gives "22nd".
    /// </summary>
    public class DateToPathHelper
    {
        DateTime date;
        InMemoryData data;
        public string GetIndexFileWithFullPath()
        {
            string indexPath = data.globalCache.rootIndexingFolder;
            indexPath = indexPath.TrimEnd('\\') + "\\";
            return indexPath + GetIndexFileName();
        }
        public string GetIndexFileName()
        {
            // The folder name is upper-cased and trimmed before hashing, so names that differ only
            // in case or surrounding spaces share one index file.
            return StaticUtil.HashOfString(GetFolderName().ToUpper().Trim()) + ".txt";
        }
        public DateToPathHelper(DateTime date, InMemoryData data)
        {
            this.date = date;
            this.data = data;
        }

        /// <summary>
        /// Valid for days 1 to 31 only. Any other value fails the debug assert and gets no suffix.
        /// </summary>
        string dayString(int day)
        {
            string postfix = string.Empty;
            switch (day)
            {
                case 1:
                case 21:
                case 31:
                    postfix = "st";
                    break;
                case 2:
                case 22:
                    postfix = "nd";
                    break;
                case 3:
                case 23:
                    postfix = "rd";
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                case 30:
                    postfix = "th";
                    break;
                default:
                    Debug.Assert(false);
                    break;
            }
            return day.ToString() + postfix;
        }
        public string GetFolderName()
        {
            var monthName = date.ToString("MMMM", CultureInfo.InvariantCulture);
            var month = date.Month;
            // DateFromFolderName splits this layout on spaces and expects the year as the fourth
            // token, after "@". Both must change together.
            string returnValue = string.Format("{1} {2} @ {0}", date.Year.ToString("D4"), monthName, dayString(date.Day));
            return returnValue;
        }
        public string GetFolderPath()
        {
            var monthName = date.ToString("MMMM", CultureInfo.InvariantCulture);
            var month = date.Month;
            // Gives "yyyy\Month\<folder name>\", relative and always ending in one backslash.
            string returnValue = string.Format("{0}\\{1}\\{1} {2} @ {0}", date.Year.ToString("D4"), monthName, dayString(date.Day));
            returnValue = returnValue.TrimEnd('\\') + "\\";
            return returnValue;
        }
        public string GetFolderParentPath()
        {
            var monthName = date.ToString("MMMM", CultureInfo.InvariantCulture);
            var month = date.Month;
            string returnValue = string.Format("{0}\\{1}", date.Year.ToString("D4"), monthName);
            returnValue = returnValue.TrimEnd('\\') + "\\";
            // Unlike GetFolderPath, this one is rooted at folderFinal.
            return data.userSettings.folderFinal + "\\" + returnValue;
        }
        public string GetYear()
        {
            return date.Year.ToString("D4");
        }
        public static bool DoesFolderContainsHint(string folderName)
        {
            string actualFolderName = RemoveHint(folderName);
            // The comparison ignores case, so only text removed by RemoveHint counts as a hint.
            // That is a '-' suffix or surrounding whitespace.
            if (string.Compare(actualFolderName, folderName, true) != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        internal static string RemoveHint(string folderNameWithHint)
        {
            // Everything from the first '-' on is the hint. "March 1st @ 2020- Trip" becomes
            // "March 1st @ 2020", matching the "- tag" suffix that OrganizePhotosJob adds.
            var words = folderNameWithHint.Split('-');
            return words[0].Trim();
        }
        public static DateTime DateFromFolderName(string folderName)
        {
            folderName = RemoveHint(folderName);
            var containingFolder = Path.GetFileName(folderName);
            var tokens = containingFolder.Split(' ');
            string month = tokens[0];
            // Only the day token is stripped of suffixes. The result is parsed as "yyyy - Month -
            // d 00:00:00" in the invariant culture, and a failure is logged and rethrown.
            string day = tokens[1].Replace("th", "").Replace("st", "").Replace("rd", "").Replace("nd", "").Trim();
            string year = tokens[3];
            string dateString = year + " - " + month + " - " + day + " 00:00:00";
            try
            {
                DateTime eventDate = DateTime.Parse(dateString, CultureInfo.InvariantCulture);
                return eventDate;
            }
            catch
            {
                StaticUtil.SendLog(string.Format("Trouble Parsing folder: {0}", folderName));
                throw;
            }
        }
        public string _del_GetFolderID()
        {
            string empeirTag = Path.GetFileName(GetFolderPath().TrimEnd('\\')).Replace("-", " ");
            return empeirTag.Trim();
        }
    }
}
