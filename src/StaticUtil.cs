/*
 * A static helper for a photo program: it keeps a shared log file that is moved aside at a size
 * cap, emails users over SMTP, hashes files and decoded images, turns free text, folder names and
 * dates into tag lists and folder names, and reads, retags, rotates and resizes images. Many
 * methods report through SendLog, which serializes its writes with a lock and swallows its own
 * errors. Tag text goes through NormalizeTAGs, wrapped by NormalizeForTags for metadata and
 * NormalizeForPath for folder names. AdjustSpeed chains a per-user settings file,
 * ConvertNobToInterval and EmailToUser. Callers pass an IfShouldIStop callback so a send can be
 * abandoned part way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using HelperFunctions;

namespace RalveLix
{
    /// <summary>
    /// Static, so it cannot be instantiated; being static and non-generic is also what lets it hold
    /// the TrimStartWith extension method.
    /// </summary>
    public static class StaticUtil
    {
        /// <summary>
        /// Read once, when the type is first initialized, and not refreshed afterwards.
        /// </summary>
        public static string ASSEMBLY_VERSION = garsaLinVersion.CurrentVersion;
        /// <summary>
        /// The log sits in a garsaLin folder under the user's roaming application-data folder. The
        /// path is joined with backslashes, so it is a Windows path.
        /// </summary>
        public static string COMMON_LOG_FILE = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\garsaLin\\garsaLinLog.txt";
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes. Once the log reaches this size, the next SendLog
        /// renames it to a free __dup__ name and starts a new file.
        /// </summary>
        static long LOG_FILE_ROUNDOFF_SIZE = 5 * 1024 * 1024; // 5 MB

        /// <summary>
        /// Held by SendLog around the size check, the rename and the append, so threads in this
        /// process do not rotate or write the log at the same moment.
        /// </summary>
        static readonly object logLock = new object();

        /// <summary>
        /// Uppercases only the first character with the current culture and leaves the rest as it
        /// is, e.g. "beach trip" becomes "Beach trip". Null and "" come back unchanged.
        /// </summary>
        public static string FirstCharToUpper(string input)
        {
            if (String.IsNullOrEmpty(input))
                return input;
            return input.First().ToString().ToUpper() + String.Join("", input.Skip(1));
        }

        // Used in BULK UPLOAD mode
        // e.g. input: Portland California Beaver Creek at International Water Festival $4.50, 37.97 MiB
        // Output: Portland_California_Beaver_Creek_At_International_Water_Festival_
        public static string _del_PathFromTags(string tagsFromPhoto)
        {
            // Commas and semicolons become spaces, so the split on spaces yields single words.
            tagsFromPhoto = tagsFromPhoto.Replace(',', ' ');
            tagsFromPhoto = tagsFromPhoto.Replace(';', ' ');

            string[] parts = tagsFromPhoto.Split(new char[] { ' ' }).ToArray();

            // Drops empty pieces and words of one or two characters, so "at" and "$4" are dropped
            // but "the" stays.
            parts = parts.Where(x => !String.IsNullOrEmpty(x) && x.Length > 2).ToArray();

            // Distinct is case-sensitive, so "Beach" and "beach" both survive.
            parts = parts.Distinct().ToArray();

            parts = parts.Select(x => x.Trim()).ToArray();

            int count = 0;
            string outputPath = string.Empty;
            foreach (string part in parts)
            {
                // Month names are skipped and do not count toward the six-word cap.
                if (IsMonthName(part))
                    continue;

                outputPath += part;
                outputPath += " ";
                count++;
                // Stops once six words have been kept.
                if (count == 6)
                    break;
            }

            outputPath = outputPath.Trim();

            // Words are joined by single spaces, the trailing space is trimmed, and the result is
            // made legal as a file name.
            return GetSafeFilename(outputPath);
        }

        /// <summary>
        /// Compares against the twelve full month names of the current culture, ignoring case
        /// through ToUpper. In English, "january" matches but "Jan" does not, because GetMonthName
        /// returns only full names.
        /// </summary>
        public static bool IsMonthName(string name)
        {
            for (int i = 1; i <= 12; i++)
            {
                string monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i);

                if (name.ToUpper() == monthName.ToUpper())
                    return true;
            }

            return false;
        }

        public static string GetSafeFilename(string filename)
        {
            // Splitting on every invalid file-name character and joining with "_" turns each such
            // character into one underscore, e.g. "a:b?c" becomes "a_b_c". The result is then cut
            // to 259 characters.
            string safeName = string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
            if (safeName.Length > 259)
                return safeName.Substring(0, 259);
            return safeName;
        }

        /// <summary>
        /// The settings file is rootSettingFolder plus the email address plus ".txt". If that file
        /// does not exist, the method does nothing: no write, no log and no email.
        /// </summary>
        public static void AdjustSpeed(InMemoryData data, string emailToSendTo, string nob, StaticUtil.IfShouldIStop shouldIStop)
        {
            Dictionary<string, string> dictSettings = new Dictionary<string, string>();

            string filePathForEmail = data.globalCache.rootSettingFolder + emailToSendTo + ".txt";
            if (File.Exists(filePathForEmail))
            {
                string[] settings = File.ReadAllLines(filePathForEmail);
                foreach (string setting in settings)
                {
                    // Each line must contain '='. A line without one gives a one-element array,
                    // and reading keyValue[1] then throws. A key that appears twice makes
                    // Dictionary.Add throw. Text after a second '=' is dropped. None of these are
                    // caught here.
                    string[] keyValue = setting.Split(new char[] { '=' });
                    if (!String.IsNullOrEmpty(keyValue[0]) && !String.IsNullOrEmpty(keyValue[1]))
                        dictSettings.Add(keyValue[0], keyValue[1]);
                }

                // This start value is replaced straight away by the interval from
                // ConvertNobToInterval.
                int intervalInMinutes = 720;

                // change what nob asks
                KeyValuePair<int, string> newValues = ConvertNobToInterval(nob);
                intervalInMinutes = newValues.Key;
                // Only IntervalInMinutes changes; the file's other settings are written back as
                // they were.
                dictSettings["IntervalInMinutes"] = newValues.Key.ToString();
                // Every setting is written back as a key=value line, replacing the whole file.
                string[] newContents = dictSettings.Select(pair => pair.Key + "=" + pair.Value).ToArray();
                File.WriteAllLines(filePathForEmail, newContents);
                SendLog(String.Format("Speed is changed to : {0}, you will receive TAG emails: {1}", nob, newValues.Value));

                string msg = String.Empty;


                // Only "stop" gives 0 minutes and so the stopped message. For example, "slow"
                // gives 2880 minutes and the adjusted message with "once every alternate day".
                if (intervalInMinutes > 0)
                {
                    string timeFreqText = newValues.Value;
                    msg = String.Format(Messages.MessageSpeedAdjusted, nob, timeFreqText);
                }
                else
                    msg = String.Format(Messages.MessageSpeedStopped, nob);

                EmailToUser(emailToSendTo, String.Format(Messages.SubjectSpeedAdjusted), msg, shouldIStop);

            }

        }

        /// <summary>
        /// Picks the largest unit whose threshold the span has not reached and formats with "G"
        /// plus the digit count in the current culture. For 90 seconds, TotalMilliseconds is 90000
        /// and TotalSeconds is 90, both past their limits, while TotalMinutes is 1.5, so the result
        /// is "1.5 minutes". Negative spans always land in milliseconds.
        /// </summary>
        public static string ToHumanTimeString(TimeSpan span, int significantDigits = 3)
        {

            var format = "G" + significantDigits;


            return span.TotalMilliseconds < 1000 ? span.TotalMilliseconds.ToString(format) + " milliseconds" :
                span.TotalSeconds < 60 ? span.TotalSeconds.ToString(format) + " seconds" :
                span.TotalMinutes < 60 ? span.TotalMinutes.ToString(format) + " minutes" :
                span.TotalHours < 24 ? span.TotalHours.ToString(format) + " hours" :
                span.TotalDays.ToString(format) + " days";
        }

        /// <summary>
        /// Logs only while a file named debug.txt exists in the process's current directory. The
        /// check runs on every call, so creating or deleting the file takes effect without a
        /// restart.
        /// </summary>
        public static void SendDebugLog(string str)
        {
            if (System.IO.File.Exists("debug.txt"))
            {
                SendLog(str);
            }
        }

        /// <summary>
        /// "90", "180" and "270" map to clockwise rotations. Any other string, null included, falls
        /// to the default and keeps the 90-degree rotation set above. The file is always saved back
        /// as JPEG at the same path.
        /// </summary>
        public static void RotateImage(string filePath, string angle)
        {

            RotateFlipType rotateFlip = RotateFlipType.Rotate90FlipNone;

            switch (angle)
            {
                case "90":
                    rotateFlip = RotateFlipType.Rotate90FlipNone;
                    break;
                case "180":
                    rotateFlip = RotateFlipType.Rotate180FlipNone;
                    break;
                case "270":
                    rotateFlip = RotateFlipType.Rotate270FlipNone;
                    break;
                default:
                    break;

            }
            // File.Delete throws on a read-only file, so the read-only flag is cleared first.
            MakeWritable(filePath);
            Bitmap newRotated = HelperFunctions.HelperFunctions.RotateFlip(filePath, rotateFlip);
            // The using disposes the rotated bitmap once it has been saved over the deleted
            // original.
            using (Bitmap originalImage = newRotated)
            {
                File.Delete(filePath);
                originalImage.Save(filePath, ImageFormat.Jpeg);
            }

            SendLog(String.Format("Rotated: {0}, {1} degree", filePath, angle));
        }

        /// <summary>
        /// Clears only the ReadOnly bit and keeps the other attributes. Does nothing if the file is
        /// already writable. GetAttributes throws if the path does not exist.
        /// </summary>
        public static void MakeWritable(string filePath)
        {
            var attr = File.GetAttributes(filePath);
            if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                attr &= ~(FileAttributes.ReadOnly);
                File.SetAttributes(filePath, attr);
            }
        }

        /// <summary>
        /// Returns true if the path contains rootOutputFolder followed by \duplicates\ or
        /// \deleted\, ignoring case, anywhere in the string. With root "C:\out",
        /// "C:\Out\Deleted\a.jpg" becomes "c:\out\deleted\a.jpg\", which contains
        /// "c:\out\deleted\", so the result is true.
        /// </summary>
        public static bool IsSpecialFolder(string rootOutputFolder, string fileName)
        {
            string[] specialFolders = new string[] { "\\duplicates\\", "\\deleted\\" };

            foreach (string specialFolder in specialFolders)
            {
                string folderName = rootOutputFolder + specialFolder;

                // Adding the trailing backslash lets a path that names the special folder itself,
                // such as "C:\out\deleted", match too. It is added at most once, because later
                // passes see it already there.
                if (!fileName.EndsWith("\\"))
                    fileName += "\\";

                if (fileName.ToLower().IndexOf(folderName.ToLower()) >= 0)
                    return true;
            }
            return false;
        }

        public static bool IsValidEmail(string email)
        {
            try
            {
                System.Net.Mail.MailAddress m = new System.Net.Mail.MailAddress(email);

                return (m.Address == email);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// emailToSendTo may hold several addresses separated by ';'. The first becomes the
        /// message's To and the others are added after it. Server and credentials come from
        /// GlobalCache. Any failure while building or sending the message is logged and not thrown.
        /// </summary>
        public static void EmailToUser(string emailToSendTo, string subject, string contents, StaticUtil.IfShouldIStop shouldIStop)
        {
            SendLog($"Emailing to user: {emailToSendTo}, subject: {subject}");

            using (SmtpClient smtp = new SmtpClient())
            {
                smtp.Port = 587;
                smtp.Host = GlobalCache.smtpServer;
                smtp.EnableSsl = true;
                // 120000 ms, i.e. Send waits up to two minutes.
                smtp.Timeout = 120000;
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new NetworkCredential(GlobalCache.smtpUser, GlobalCache.smtpPassword);

                // With subject "Speed" and key "K", the subject becomes "Speed- (K)".
                subject += String.Format("- ({0})", GlobalCache.SendersKey);

                contents += Messages.MessageSignature;

                var recipients = emailToSendTo.Split(new[] { ';' });

                try
                {
                    // The constructor parses recipients[0]. If that entry is empty or invalid, the
                    // constructor throws and the catch below logs the failure.
                    using (MailMessage mm = new MailMessage(GlobalCache.FromEmail, recipients[0], subject, contents))
                    {
                        int cnt = 0;
                        foreach (string recipient in recipients)
                        {
                            // Polled before each recipient, including the first. Returning true
                            // leaves without sending, and the usings dispose the message and the
                            // client.
                            if (shouldIStop())
                                return;

                            // Index 0 is skipped because the constructor already added it. cnt is
                            // incremented only here, so no later entry is skipped.
                            if (cnt == 0)
                            {
                                cnt++;
                                continue;
                            }

                            // Empty entries, such as the one after a trailing ';', are ignored.
                            if (!String.IsNullOrEmpty(recipient))
                                mm.To.Add(recipient);
                        }

                        mm.BodyEncoding = UTF8Encoding.UTF8;
                        mm.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                        // The body, signature included, is sent as UTF-8 HTML, so contents is
                        // treated as markup.
                        mm.IsBodyHtml = true;
                        smtp.Send(mm);
                    }
                }
                catch (Exception ex)
                {
                    SendLog($"Emailing to user: {emailToSendTo}, subject: {subject} failed. Error: {ex.Message}");
                }

            }
        }

        /// <summary>
        /// Uses the same size rule as SendLog for any file, but without the lock. Any error is
        /// swallowed, including a missing file, since FileInfo.Length throws when the file does not
        /// exist.
        /// </summary>
        public static void moveFileIfLarge(string fileName)
        {
            try
            {
                FileInfo info1 = new FileInfo(fileName);
                if (info1.Length >= LOG_FILE_ROUNDOFF_SIZE)
                    File.Move(fileName, NextAvailableFileName(Path.GetDirectoryName(fileName), Path.GetFileName(fileName)));
            }
            catch (Exception)
            {
                // ignore. Running under multi-threaded environment
                // it crashes to say the file to created already
            }
        }

        /// <summary>
        /// Each entry is "local time: message" plus Environment.NewLine, and WriteLine adds another
        /// line end, so every entry is followed by a blank line. The timestamp uses the current
        /// culture's default format.
        /// </summary>
        public static void SendLog(string str)
        {
            string logMsg = String.Format("{0}: {1}{2}", DateTime.Now.ToString(), str, Environment.NewLine);

            try
            {
                // The lock covers only threads in this process. Errors from other writers, such as
                // a locked file, fall into the empty catch and that entry is lost.
                lock (logLock)
                {

                    if (File.Exists(COMMON_LOG_FILE))
                    {
                        FileInfo logFileInfo1 = new FileInfo(COMMON_LOG_FILE);
                        if (logFileInfo1.Length >= LOG_FILE_ROUNDOFF_SIZE)
                            File.Move(COMMON_LOG_FILE, NextAvailableFileName(Path.GetDirectoryName(COMMON_LOG_FILE), Path.GetFileName(COMMON_LOG_FILE)));
                    }

                    // AppendText creates the file when it is missing, which is what starts a fresh
                    // log after the rename above.
                    using (StreamWriter sw = File.AppendText(COMMON_LOG_FILE))
                    {

                        sw.WriteLine(logMsg);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch
            {
                // ignore. Running under multi-threaded environment
                // it crashes to say the file is locked already
            }

        }

        /// <summary>
        /// Returns folder\fileName if that path is free. Otherwise it tries name__dup__0.ext,
        /// name__dup__1.ext and so on until one is free. With a.jpg and a__dup__0.jpg present, it
        /// returns a__dup__1.jpg. The folder and name are joined with a backslash.
        /// </summary>
        public static string NextAvailableFileName(string folderName, string fileName)
        {

            int count = 0;
            string newPath = folderName + "\\" + fileName;
            while (File.Exists(newPath))
            {
                // count++ is post-increment, so the first candidate is __dup__0.
                newPath = folderName + "\\" + Path.GetFileNameWithoutExtension(fileName) + "__dup__" + String.Format("{0:d}", count++) + Path.GetExtension(fileName);
            }
            return newPath;
        }
        /// <summary>
        /// Reads the time stored under keyName and returns true when the interval is 0, no value is
        /// stored, or at least intervalInSeconds have passed. With 3600 and a value 30 minutes old,
        /// 1800 &lt; 3600 gives false. The method only reads, and DateTime.Parse throws on text it
        /// cannot parse.
        /// </summary>
        public static bool IsDurationPassedYet(string dbName, string keyName, int intervalInSeconds)
        {
            FileBasedDB db = new FileBasedDB(dbName);
            // A zero interval returns true before any read, although the database object has
            // already been built.
            if (intervalInSeconds == 0)
                return true;

            string value = db.Read(keyName);

            if (String.IsNullOrEmpty(value))
                return true;

            DateTime dtLastSet = DateTime.Parse(value);
            if ((DateTime.Now - dtLastSet).TotalSeconds < intervalInSeconds)
                return false;

            return true;
        }

        /// <summary>
        /// Logs the caller's message, the exception's message, stack trace and source, and the
        /// inner exception's ToString, or a placeholder exception when there is none. Debug.Assert
        /// then shows a failure dialog in Debug builds; calls to it are compiled out of Release
        /// builds.
        /// </summary>
        public static void LogException(string message, Exception e)
        {
            Exception inner = e.InnerException != null ? e.InnerException : new Exception("no inner");
            SendLog(String.Format("Error : {0}\nException Message: {1}\nStack Trace:\n{2}Source: {3}\nInner Exception: {4}",
                           message, e.Message, e.StackTrace, e.Source, inner));
            Debug.Assert(false, e.Message);
        }
        /// <summary>
        /// Trimming first turns whitespace-only entries into "" so they are filtered out, and lets
        /// " a" and "a " collapse under Distinct. For example, {" a", "a ", "", " "} becomes {"a"}.
        /// Matching is case-sensitive, and a null element throws at Trim.
        /// </summary>
        public static string[] NormalizeArray(string[] strArray)
        {
            strArray = strArray.Select(x => x.Trim()).ToArray();
            strArray = strArray.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            strArray = strArray.Distinct().ToArray();
            return strArray;
        }
        /// <summary>
        /// Formats String.GetHashCode as uppercase hex, with negatives in two's complement, e.g. -1
        /// gives "FFFFFFFF". That hash can differ between runtimes and, on .NET Core, between
        /// processes, so the text identifies a string only within one run.
        /// </summary>
        public static string GetHashCode(string str)
        {
            return string.Format("{0:X}", str.GetHashCode());
        }

        /// <summary>
        /// ASCII encoding turns every non-ASCII character into '?', so strings that differ only in
        /// such characters give the same 32-character MD5 hex.
        /// </summary>
        public static string HashOfString(string input)
        {
            return ByteToHash(Encoding.ASCII.GetBytes(input));
        }

        /// <summary>
        /// Takes the physical address of the first interface in enumeration order whose status is
        /// Up, then hashes it. If no interface is up, it hashes the empty string.
        /// </summary>
        public static string GetMacAddress()
        {
            string macAddresses = string.Empty;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < nics.Length; i++)
            {
                NetworkInterface adapter = nics[i];
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += adapter.GetPhysicalAddress().ToString();
                    break;
                }
            }
            return HashOfString(macAddresses);
        }

        /// <summary>
        /// MD5 yields 16 bytes. BitConverter writes them as "AB-CD-...", and removing the dashes
        /// and lowercasing gives 32 lowercase hex characters.
        /// </summary>
        static string ByteToHash(byte[] data)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                byte[] hash = md5.ComputeHash(data);
                md5.Clear();
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        // this method ensures file move 
        public static void EnsureMove(string src, string dest, string operation)
        {
            try
            {
                // dest must include a folder. For a bare file name, GetDirectoryName gives "" and
                // CreateDirectory("") throws.
                if (!Directory.Exists(Path.GetDirectoryName(dest)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                }
                string finalSrc = NextAvailableFileName(Path.GetDirectoryName(dest), Path.GetFileName(dest));
                File.Move(src, finalSrc);
            }
            catch (Exception ex)
            {
                SendDebugLog(string.Format("Can not move, will try again later - Source:{0} -> Destination: {1}, Operation: {2}, Error: {3}", src, dest, operation, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Reads the whole file into memory and hashes the raw bytes. Convert.ToInt32 throws
        /// OverflowException for files larger than Int32.MaxValue bytes.
        /// </summary>
        static string InternalHashFromAnyFile(string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                int len = Convert.ToInt32(fs.Length);
                byte[] bytes = new byte[len];
                fs.Read(bytes, 0, len);

                return ByteToHash(bytes);
            }
        }

        /// <summary>
        /// The unit is floor(log base 1024), and the value is rounded to one decimal. 1536 gives
        /// place 1 and "1.5KB", 1023 gives "1023B", and -2048 gives "-2KB" because the sign is put
        /// back. long.MinValue makes Math.Abs throw. The number uses current-culture formatting.
        /// </summary>
        public static string BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }

        /// <summary>
        /// Hashes the decoded image re-encoded as BMP rather than the file's bytes, so the result
        /// follows the pixels and size, not how the JPEG stores them.
        /// </summary>
        public static string HashOfJPEG(String file)
        {
            using (Bitmap bmpTemp = StaticUtil.ConvertToBitmap(file))
            using (MemoryStream ms = new MemoryStream())
            {
                bmpTemp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                return ByteToHash(ms.ToArray());
            }
        }
        /// <summary>
        /// File.Open with only a mode opens for read and write with no sharing, so the file must be
        /// writable and not held open elsewhere. The caller owns and must dispose the returned
        /// Bitmap.
        /// </summary>
        public static Bitmap ConvertToBitmap(String fileName)
        {
            using (Stream BitmapStream = System.IO.File.Open(fileName, System.IO.FileMode.Open))
            {
                // The Bitmap copy is made while the stream is still open, because GDI+ images read
                // lazily from their stream. The source Image is disposed once copied.
                using (Image img = System.Drawing.Image.FromStream(BitmapStream))
                    return new Bitmap(img);
            }
        }

        /// <summary>
        /// Only ".jpg", in any case, counts. ".jpeg" returns false, so HashOfFile hashes such files
        /// by their raw bytes.
        /// </summary>
        public static bool IsFileJPEGType(String file)
        {
            if (Path.GetExtension(file).ToLower() == ".jpg")
            {
                return true;
            }
            else
                return false;
        }



        /// <summary>
        /// Returns the interval in minutes with the phrase used in emails. 1440 is the number of
        /// minutes in a day: "slower" gives 10080, "slow" 2880, "medium" 1440, "fast" 720 and
        /// "faster" 360. Any other text also gives 720. Matching ignores case, and null throws at
        /// ToLower.
        /// </summary>
        public static KeyValuePair<int, string> ConvertNobToInterval(string nobSetting)
        {
            switch (nobSetting.ToLower())
            {
                case "stop":
                    return new KeyValuePair<int, string>(0, "not at all");
                case "slower":
                    return new KeyValuePair<int, string>(1440 * 7, "once a week");
                case "slow":
                    return new KeyValuePair<int, string>(1440 * 2, "once every alternate day");
                case "medium":
                    return new KeyValuePair<int, string>(1440 * 1, "once a day");
                case "fast":
                    return new KeyValuePair<int, string>(720 * 1, "two times a day");
                case "faster":
                    return new KeyValuePair<int, string>(360 * 1, "four times a day");
                default:
                    return new KeyValuePair<int, string>(720 * 1, "two times a day");
            }
        }

        /// <summary>
        /// .jpg files are hashed by their pixels, and if decoding fails they fall back to raw
        /// bytes, logged only in debug mode. Other files are hashed by raw bytes; if that fails,
        /// the method logs through LogException and rethrows.
        /// </summary>
        public static string HashOfFile(String file)
        {
            bool isJpeg = false;
            try
            {
                if (IsFileJPEGType(file))
                {
                    // Set before the pixel hash runs, so the catch can tell which path failed.
                    isJpeg = true;
                    return HashOfJPEG(file);
                }
                else
                    return InternalHashFromAnyFile(file);
            }
            catch (Exception ex)
            {
                string message = String.Empty;
                if (isJpeg)
                {
                    message = String.Format("Couldn't do JPEG hash, so taking it as regular file - {0}", file);
                    SendDebugLog(message);
                    return InternalHashFromAnyFile(file);
                }

                // message is still empty here, because it is filled only on the JPEG path, which
                // has already returned.
                LogException(message, ex);
                throw;
            }
        }

        /// <summary>
        /// Scales so the longer edge equals maximumEdgeSize. With 4000x3000 and 1600, the aspect is
        /// 1.333, giving 1600x1200; 3000x4000 gives 1200x1600. The file's property items are copied
        /// onto the result, which is encoded with the encoder at index 1 and the given quality. Any
        /// exception returns false.
        /// </summary>
        public static bool _del_ResizeImage(FileInfo file, int maximumEdgeSize, long quality)
        {
            FileStream stream = null;
            Image inputImage = null;
            Image newImage = null;
            Graphics thumbGraph = null;
            try
            {
                stream = file.OpenRead();
                // Items are pushed in read order and popped in reverse, so they are set on the new
                // image in reverse order.
                Stack<PropertyItem> properties = new Stack<PropertyItem>();
                inputImage = Image.FromStream(stream);
                if (inputImage.PropertyItems != null)
                {
                    foreach (PropertyItem property in inputImage.PropertyItems) properties.Push(property);
                }

                stream.Close();
                stream.Dispose();

                double aspect = (double)inputImage.Width / (double)inputImage.Height;
                int newWidth;
                int newHeight;
                if (aspect < 1)
                {
                    newHeight = maximumEdgeSize;
                    newWidth = Convert.ToInt32(maximumEdgeSize * aspect);
                }
                else
                {
                    newWidth = maximumEdgeSize;
                    newHeight = Convert.ToInt32(maximumEdgeSize / aspect);
                }

                // The method never enlarges: it returns false and leaves the file untouched.
                if (newWidth > inputImage.Width || newHeight > inputImage.Height) return false;

                newImage = new Bitmap(newWidth, newHeight);
                thumbGraph = Graphics.FromImage(newImage);
                thumbGraph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                thumbGraph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                thumbGraph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                thumbGraph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                thumbGraph.DrawImage(inputImage, 0, 0, newWidth, newHeight);

                ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
                EncoderParameters param = new EncoderParameters(1);
                param.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

                // The resized photo is made in memory first, so a failure leaves the original file.
                while (properties.Count > 0) newImage.SetPropertyItem(properties.Pop());

                MemoryStream encoded = new MemoryStream();
                newImage.Save(encoded, info[1], param);

                // The original is deleted only after encoding into memory has succeeded. OpenWrite
                // then creates a new file with the same name.
                File.Delete(file.FullName);

                stream = file.OpenWrite();

                encoded.WriteTo(stream);

                stream.Close();
                stream.Dispose();

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // On error paths this closes and disposes whatever was opened before the failure.
                if (stream != null) stream.Close();
                if (thumbGraph != null) thumbGraph.Dispose();
                if (newImage != null) newImage.Dispose();
                if (inputImage != null) inputImage.Dispose();
            }
        }

        /// <summary>
        /// dateTakenFound is set to true only when the date is read. On failure it keeps its value,
        /// and the exception is reported and rethrown.
        /// </summary>
        public static DateTime GetEligibleDateTime(string filename, ref bool dateTakenFound)
        {
            try
            {
                DateTime dateTaken = StaticUtil.GetDateTakenFromImage(filename);
                dateTakenFound = true;
                return dateTaken;
            }
            catch (Exception wwww)
            {
                StaticUtil.ReportDateTimeReadError(filename, wwww);
                throw wwww;
            }
        }

        // if removeInsignificant else "and the that this and or for while far which she he you to".trim().Split
        // removeSmallerThanThisLength - what should be the minimum length of the caption
        // changeToTitleCase
        // limit the number of tags
        private static string NormalizeTAGs(string tagsInput, bool smartRemove, bool removeInsignificant, int removeSmallerThanThisLength, bool changeToTitleCaseEachWord, bool sort, int limit)
        {
            // Each word is matched with a space on both sides, case-sensitive, and before other
            // separators become spaces. So only interior lowercase words that are bounded by
            // spaces go. Replace does not rescan, so "a the the b" becomes "a the b".
            string[] insignificantsWords = new string[] { " and ", " the ", " that ", " this ", " and ", " or ", " for ", " while ", " far ", " which ", " she ", " he ", " you ", " to " };

            if (removeInsignificant)
            {
                foreach (string insignificantWord in insignificantsWords)
                {
                    tagsInput = tagsInput.Replace(insignificantWord, " ");
                }
            }

            // Newlines, punctuation, slashes and hyphens all become spaces so the single split
            // below separates words.
            tagsInput = tagsInput.Replace('\n', ' ');
            tagsInput = tagsInput.Replace(';', ' ');
            tagsInput = tagsInput.Replace(',', ' ');
            tagsInput = tagsInput.Replace('\0', ' ');
            tagsInput = tagsInput.Replace('\\', ' ');
            tagsInput = tagsInput.Replace('/', ' ');
            tagsInput = tagsInput.Replace(':', ' ');
            tagsInput = tagsInput.Replace('-', ' ');
            tagsInput = tagsInput.Replace('_', ' ');
            tagsInput = tagsInput.Replace('@', ' ');

            string[] tagArray = tagsInput.Split(' ');

            // Keeps words longer than removeSmallerThanThisLength: 2 keeps words of three or more
            // characters, and 0 keeps any non-empty word.
            tagArray = tagArray.Where(x => !string.IsNullOrEmpty(x) && x.Length > removeSmallerThanThisLength).ToArray();

            // Distinct is case-sensitive and runs before title casing, so "beach" and "Beach" both
            // pass and both print as "Beach".
            tagArray = tagArray.Distinct().ToArray();

            tagArray = tagArray.Select(x => x.Trim()).ToArray(); // Remove spaces etc

            if (sort)
            {
                // Array.Sort on strings compares with the current culture, before any title
                // casing.
                Array.Sort(tagArray);
            }

            // above step can give us back empty removedArray, so check
            string result = string.Empty;

            int count = 0;
            foreach (string tag in tagArray)
            {
                // When smartRemove is set, words that IsGoodTag rejects are skipped and do not
                // count toward the limit.
                if (smartRemove && !IsGoodTag(tag))
                {
                }
                else
                {
                    if (changeToTitleCaseEachWord)
                    {
                        result += UppercaseFirst(tag.ToLower().Trim());
                    }
                    else
                    {
                        result += tag.Trim();
                    }

                    result += ", ";
                    count++;

                    // -1 means no limit. With 3, the loop stops after the third accepted tag.
                    if (limit != -1 && count == limit)
                    {
                        break;
                    }
                }
            }
            // remove trailing and starting comma etc
            return result.Trim(' ').Trim(',');
        }

        // This function removes keyword which are already embedded in the file name
        // e.g. File name is: UK England 11 Jan 2018 @ DC Comic Con London 11J.jpg
        // and tags are: Cancun beach blue cancun ocean sea spending summer vacation Day Tickets vacations
        // then this function removes Cancun from the current tags as cancun is already there in the File name.
        public static string RemoveFileNameFromTag(string finalPath, string tags)
        {

            // The file name keeps its extension, so the last word carries it, e.g. "BEACH.JPG".
            // For "C:\x\Cancun Beach.jpg" and tags "cancun, sea", "cancun" matches "CANCUN" and is
            // dropped, so the result is " sea ". The kept tags are joined with spaces, not commas.
            string fileName = Path.GetFileName(finalPath).Trim();
            fileName = fileName.Replace('\n', ' ');
            fileName = fileName.Replace(';', ' ');
            fileName = fileName.Replace(',', ' ');
            fileName = fileName.Replace('\0', ' ');
            fileName = fileName.Replace('\\', ' ');
            fileName = fileName.Replace('/', ' ');
            fileName = fileName.Replace(':', ' ');
            fileName = fileName.Replace('-', ' ');
            fileName = fileName.Replace('_', ' ');
            fileName = fileName.Replace('@', ' ');

            var pair = fileName.ToUpper().Split(' ');

            var finalTags = tags.Split(',');

            var cleanTags = "";
            foreach (var aTag in finalTags)
            {
                // The trimmed, uppercased tag is compared, but the original text of the tag,
                // spaces included, is what gets appended.
                if (!pair.Contains(aTag.ToUpper().Trim()))
                {
                    cleanTags += aTag;
                    cleanTags += " ";
                }
            }

            return cleanTags;
        }

        /// <summary>
        /// Merges into or replaces the file's tags, normalized by NormalizeForTags, writes them
        /// through SetEXIFData, and rewrites the file in place as JPEG whatever its extension.
        /// Returns the tags written, or "" after logging any error.
        /// </summary>
        public static string SetTagsWrapper(string file, string comments, string tags, bool overWriteExistingTags)
        {
            try
            {
                string newTagsInCSV = string.Empty;
                if (!overWriteExistingTags)
                {
                    // ADD to existing tags in the file
                    string materialTags; string existingTagsInCSV;
                    HelperFunctions.HelperFunctions.GetEXIFData(file, out materialTags, out existingTagsInCSV);
                    newTagsInCSV = NormalizeForTags(existingTagsInCSV + " " + tags);
                    // The comparison is case-sensitive. If adding the new tags leaves the
                    // normalized list unchanged, the file is not rewritten.
                    if (String.Compare(NormalizeForTags(existingTagsInCSV), newTagsInCSV, false) == 0)
                        return newTagsInCSV;
                }
                else
                    newTagsInCSV = NormalizeForTags(tags);

                MakeWritable(file);

                // Save our modified image in memory
                using (MemoryStream inMemory = new MemoryStream())
                {
                    // The image is encoded completely into memory, and the bitmap is disposed,
                    // before the file is opened with FileMode.Create, which truncates it.
                    using (Bitmap finalBitmap = HelperFunctions.HelperFunctions.SetEXIFData(file, comments, newTagsInCSV))
                        finalBitmap.Save(inMemory, System.Drawing.Imaging.ImageFormat.Jpeg);
                    // Replace the on-disk image with our new in-memory one
                    byte[] newData = inMemory.ToArray();

                    using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fs.Write(newData, 0, newData.Length);
                    }
                }

                return newTagsInCSV;
            }
            catch (Exception ex)
            {
                SendLog(String.Format("Can't set tags for : {0}. Error: {1}", file, ex.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives "year month weekday season", e.g. 15 July 2018 gives "2018 July Sunday Summer" in
        /// English. The month name follows the current culture, but DayOfWeek prints its English
        /// enum name.
        /// </summary>
        public static string DetermineAutoTAGs(DateTime dateTime)
        {
            string dateAsString = dateTime.ToLongDateString();
            string monthAsStr = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(dateTime.Month);

            string txtTAGs = dateTime.Year.ToString() + " " + monthAsStr + " " + dateTime.DayOfWeek + " " + DetermineSeason(dateTime);
            return txtTAGs;
        }

        // Remove filePath till the point it is starting at root folder
        public static string TrimStartWith(this string filePath, string folder)
        {

            if (!filePath.EndsWith("\\"))
                filePath += "\\";

            if (!folder.EndsWith("\\"))
                folder += "\\";

            if (filePath.IndexOf(folder) == 0)
            {
                return filePath.Substring(folder.Length);
            }
            return string.Empty;
        }


        /// <summary>
        /// Watch folders are tried longest first, so with both C:\photos and C:\photos\trip
        /// watched, a file under trip loses the longer prefix. Matching ignores case. If no folder
        /// matches, the assertion fires in Debug builds and the path is returned unchanged.
        /// </summary>
        public static string StripInputFolderAway(string filePath, List<string> watchFolderList)
        {
            foreach (string pathToStrip in watchFolderList.OrderByDescending(x=>x.Length))
            {
                if (filePath.IndexOf(pathToStrip, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return filePath.Substring(pathToStrip.Length);
                }
            }
            Debug.Assert(false, "Unreachable code");
            return filePath;
        }

        // Takes String "KEYWORD:\garsalin\Cancun Beach Blue Ocean\Cancun Summer Vacation Days\Playa Delfines Day 3\0A073338.JPG"
        // Parse the folder names and return KeyWords separted by space
        public static string GetSuggestedTagsFromFolderName(string filePath, List<string> watchFolderList, bool forPath)
        {
            // strip the replace_root PART from the actual path
            filePath = StripInputFolderAway(filePath, watchFolderList);

            // The remainder usually starts with a backslash, and dropping it keeps the first split
            // segment from being empty.
            filePath = filePath.TrimStart('\\');

            string suggestedTags = string.Empty;

            string[] filePaths = filePath.Split(new char[] { '\\' });
            foreach (String path in filePaths)
            {
                // Process only folder with tags, intead of regular with names e.g.
                // E:\garsalin\Cancun Beach Blue Ocean\Cancun Summer Vacation Days\Playa Delfines Day 3
                // E:\garsalin\Cancun Anniversary 2015\with family\-Cancun -day 3 -Anniversary -Beach -Family -Friends -2015 Sept\Mexico 2015 Playa Delfines
                // E:\technology-tablets-nexus-10\a21c62ba-c108-473b-bdad-6fa8d08de415

                if (path.Trim().IndexOf('-') == 0)
                {
                    // format is for path: -Cancun -day 3 -Anniversary -Beach -Family -Friends -2015 Sept
                    suggestedTags += " " + path;
                }
            }

            if (forPath)
                return NormalizeForPath(suggestedTags, true);
            else
                return NormalizeForTags(suggestedTags);
        }

        /// <summary>
        /// Calls NormalizeTAGs with title casing, no length filter, no word removal, no sort and no
        /// limit. It then drops month names, keeps at most 15 distinct words and makes the result
        /// file-name safe. With smartRemove, "-Cancun -day 3 -Anniversary -2015 Sept" gives "Cancun
        /// Day Anniversary Sept", because IsGoodTag rejects "3" and "2015" and "Sept" is not a full
        /// month name.
        /// </summary>
        public static string NormalizeForPath(string keywords, bool smartRemove)
        {
            string tags = NormalizeTAGs(keywords, smartRemove, false, 0, true, false, -1);

            if (string.IsNullOrEmpty(tags))
                return string.Empty;

            tags = FirstCharToUpper(tags);

            tags = tags.Replace(',', ' ');
            tags = tags.Replace(';', ' ');

            string[] parts = tags.Split(new char[] { ' ' }).ToArray();

            parts = parts.Where(x => !String.IsNullOrEmpty(x)).ToArray();
            parts = parts.Distinct().ToArray();

            parts = parts.Select(x => x.Trim()).ToArray();

            int count = 0;
            string outputPath = string.Empty;
            foreach (string part in parts)
            {
                if (IsMonthName(part))
                    continue;

                outputPath += part;
                outputPath += " ";
                count++;
                if (count == 15)
                    break;
            }

            outputPath = outputPath.Trim();
            parts = outputPath.Split(new char[] { ' ' }).ToArray();

            // A lone word of one or two characters gives "", so a folder is not named after it.
            if (parts.Length == 1 && parts[0].Length <= 2)
                outputPath = string.Empty;   // if tags are like "FY" ignore it

            return GetSafeFilename(outputPath);
        }
        /// <summary>
        /// Removes interior filler words and words of two characters or fewer, then sorts,
        /// title-cases and keeps every tag. Numbers are not filtered, so "beach the ocean 3 2015"
        /// gives "2015, Beach, Ocean".
        /// </summary>
        public static string NormalizeForTags(string keywords)
        {
            string str = NormalizeTAGs(keywords, false, true, 2, true, true, -1);
            return str;
        }

        /// <summary>
        /// Reads DateTaken through WPF's BitmapFrame while the stream is still open and parses it
        /// with the current culture. When there is no date, Parse gets null and throws. Every error
        /// goes back to GetEligibleDateTime.
        /// </summary>
        static DateTime GetDateTakenFromImage(string path)
        {
            string dateTaken = string.Empty;

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    BitmapSource img = BitmapFrame.Create(fs);

                    BitmapMetadata md = (BitmapMetadata)img.Metadata;
                    dateTaken = md.DateTaken;

                    return DateTime.Parse(md.DateTaken);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        // This happens on DLL level KNOWN BUG 
        // System.NotSupportedException: Specified method is not supported
        // --->System.NotSupportedException: This codec does not support the specified property
        static void ReportDateTimeReadError(string filename, Exception e)
        {
            string MySubject = string.Empty;

            if (e.Message == "This codec does not support the specified property.")
            {
                string ext = Path.GetExtension(filename).ToLower();

                switch (ext)
                {
                    case ".nef":
                        MySubject = "Nikon";
                        break;
                    case ".cr2":
                        MySubject = "Canon";
                        break;
                }

                if (!string.IsNullOrEmpty(MySubject))
                {
                }
            }
        }

        /// <summary>
        /// A GDI+ PropertyItem cannot be constructed directly, so one is taken from a reference
        /// JPEG and its value is replaced afterwards. The file is read from the current directory
        /// and downloaded only when missing. The random query value changes every call, so an HTTP
        /// cache keyed on the full address will not serve an earlier response.
        /// </summary>
        static PropertyItem GetPropItemOfKnownImage()
        {
            string localFileName = "reference.jpg";
            Random random = new Random();
            int randomNumber = random.Next();
            string urlImageName = "http://builds-host.example/builds/reference.jpg?v=" + randomNumber.ToString();
            if (!File.Exists(localFileName))
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(urlImageName, @".\" + localFileName);
                }
            }
            using (var fs = new FileStream(localFileName, FileMode.Open, FileAccess.Read))
            using (var img = Image.FromStream(fs, false, false))
            {
                // 0x9003 is 36867, the date-taken tag named above
                // ShouldNotUse_SeDateTakenFromImage. If the reference image lacks it, the method
                // throws.
                int dateTakenId = 0x9003;
                if (img.PropertyIdList.Contains(dateTakenId))
                {
                    return img.GetPropertyItem(dateTakenId);
                }

                throw new Exception("Can't read DateTaken prop Item");
            }
        }

        /// <summary>
        /// Loads the existing tags into currentTAGS, scales the image to askedWidth without
        /// enlarging, applies the EXIF orientation, overlays GlobalCache.ImageComment, and returns
        /// the path of a copy in the temp folder. A missing file or any error gives "". For
        /// 4000x3000 with 1000, vScale is 4, giving 1000x750.
        /// </summary>
        public static string ResizeImage(double askedWidth, String file, ref string currentTAGS)
        {
            if (!File.Exists(file))
                return String.Empty;

            string newFile = String.Empty;
            int newParaWidth = 8;

            bool auto_rotate_and_flip = false;
            try
            {
                string existingTAGsFromOriginal;

                // The second out value is the one SetTagsWrapper treats as the file's CSV tag
                // list, so the caller gets the current tags through the ref parameter.
                HelperFunctions.HelperFunctions.GetEXIFData(file, out existingTAGsFromOriginal, out currentTAGS);

                using (Image inImage = System.Drawing.Image.FromFile(file))
                {

                    // HScale is the target width in pixels, capped at the original width, so an
                    // 800-wide image asked for 1000 stays 800x600.
                    double HScale = inImage.Width > askedWidth ? askedWidth : inImage.Width;
                    double vScale = (inImage.Width / HScale);
                    double newVscale = inImage.Height / vScale;

                    //new memory image
                    Rectangle rect = new Rectangle(0, 0, (int)HScale, (int)newVscale);
                    // The int casts truncate, so 3000x2001 scaled to 1000 wide gives vScale 3 and
                    // a height of 667.
                    using (Bitmap outImage = new Bitmap((int)HScale, (int)newVscale))
                    {
                        outImage.SetResolution(inImage.HorizontalResolution, inImage.VerticalResolution);

                        using (Graphics graphics = Graphics.FromImage(outImage)) // memory image surface for drawing
                        {
                            // SourceCopy writes the source pixels, alpha included, instead of
                            // blending them with the blank bitmap.
                            graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy; // when drawing, we will *replace* the drawing surface
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                            // when drawing we scale the image wrapping it on all sides to eliminate the distortion
                            using (ImageAttributes wrapMode = new ImageAttributes())
                            {
                                // TileFlipXY makes the bicubic filter sample mirrored copies of
                                // the edge pixels rather than empty space beyond the border.
                                wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY); // prevent the image border duplication
                                graphics.DrawImage(inImage, rect, 0, 0, inImage.Width, inImage.Height, GraphicsUnit.Pixel, wrapMode);
                            }
                        }
                        // rotate image and flip image
                        {
                            // half of the exif orientation information is represented by rotating.
                            // http://www.impulseadventure.com/photo/exif-orientation.html

                            if (inImage.PropertyIdList.Contains(0x0112))
                            {
                                // The first byte of tag 0x0112 is read as the orientation code 1
                                // to 8. It is applied to the resized output, so for codes 5 to 8
                                // the width and height swap.
                                int rotationValue = inImage.GetPropertyItem(0x0112).Value[0];
                                switch (rotationValue)
                                {
                                    case 1: // landscape, do nothing
                                        break;

                                    case 2: // flipped landscape
                                        outImage.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                        break;

                                    case 3: // upside down
                                        outImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        break;

                                    case 4: // flipped upside down
                                        outImage.RotateFlip(RotateFlipType.Rotate180FlipX);
                                        break;

                                    case 5: // flipped on left side
                                        outImage.RotateFlip(RotateFlipType.Rotate90FlipX);
                                        auto_rotate_and_flip = true;
                                        break;

                                    case 6: // rotated 90
                                        outImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        auto_rotate_and_flip = true;
                                        break;

                                    case 7: // flipped on right side rotated 3
                                        outImage.RotateFlip(RotateFlipType.Rotate270FlipX);
                                        auto_rotate_and_flip = true;
                                        break;

                                    case 8: //  rotated 270
                                        outImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        auto_rotate_and_flip = true;
                                        break;

                                    default:
                                        SendDebugLog(String.Format("An orientaton of {0} not implemented", rotationValue));
                                        // ignore other rotations / flips, no camera does this, no one should
                                        break;
                                }
                            }

                        }

                        if (inImage.Width < inImage.Height)
                        {
                            newParaWidth = 8;
                        }

                        if (auto_rotate_and_flip)
                        {
                            if (inImage.Width > inImage.Height)
                            {
                                newParaWidth = 8;
                            }
                        }

                        // The copy goes to the temp folder under the source's file name. Two
                        // sources with the same name map to the same temp path, so a later call
                        // replaces an earlier result.
                        newFile = Path.GetTempPath() + Path.GetFileName(file);
                        outImage.Save(newFile);
                    }

                    // The overlay helper reads the resized temp file, and its result is saved back
                    // over that same path.
                    using (Bitmap outImage = HelperFunctions.HelperFunctions.TextOverlay(newFile, GlobalCache.ImageComment, newParaWidth))
                    {
                        outImage.Save(newFile);
                    }
                }

            }
            catch (Exception e)
            {
                // LogException also asserts in Debug builds. The caller sees only the empty
                // result.
                StaticUtil.LogException(String.Format("Error in resizing file: {0}", file), e);
                return String.Empty;
            }

            return newFile;
        }

        // Supported formats: JPEG, JPG, PNG, CR2, NEF
        public static string[] _del_GetSupportedFileType()
        {
            // Lowercase extensions with their leading dot.
            string[] inputFileType = new string[] { ".jpg", ".jpeg", ".png", ".cr2", ".nef" };

            return inputFileType;
        }

        /// <summary>
        /// Returns nothing if the folder itself is hidden. Otherwise it keeps files whose names end
        /// in any GlobalCache.SupportedFileTypes entry, ignoring case, and drops hidden files. With
        /// AllDirectories, only the root's hidden flag is checked, so non-hidden files inside
        /// hidden subfolders are still returned.
        /// </summary>
        public static string[] GetSupportedFiles(string path, System.IO.SearchOption option = System.IO.SearchOption.TopDirectoryOnly)
        {
            // ignore hidden directories such as _flipboard etc
            DirectoryInfo di = new DirectoryInfo(path);
            if ((di.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
            {
                return new string[] { };
            }

            string[] exts = GlobalCache.SupportedFileTypes;

            // The query is lazy. ToArray below drives the enumeration, building one FileInfo per
            // matching file to read its attributes.
            var filteredFiles = from file in Directory.EnumerateFiles(path, "*.*", option)
                                where exts.Any(x => file.ToUpper().EndsWith(x.ToUpper(),StringComparison.OrdinalIgnoreCase))
                                select file;

            var filteredFilesObjs = from file in filteredFiles
                                    select new { file = file, info = new FileInfo(file) };

            var filteredFiles2 = from e in filteredFilesObjs
                                 where !(((e.info.Attributes &
                                       System.IO.FileAttributes.Hidden) ==
                                       System.IO.FileAttributes.Hidden))
                                 select e.file;

            return filteredFiles2.ToArray();


        }


        // For date taken properties is set to .../9003 or "36867"
        // DateTime (36867) Date and time of original data generation [ASCII] 
        private static void ShouldNotUse_SeDateTakenFromImage(string file, DateTime dateTime)
        {
            string newFile = string.Empty;

            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            using (var img = Image.FromStream(fs, false, false))
            {
                MakeWritable(file);
                PropertyItem propItem = GetPropItemOfKnownImage();

                // For some reason, the image will not save if same format on the date image is there (e.g. nikon).
                // Hence even if it was from nikon, we still save it as jpeg
                string value = dateTime.ToString("yyyy:MM:dd HH:mm:ss");

                propItem.Value = Encoding.ASCII.GetBytes(value);

                img.SetPropertyItem(propItem);

                // Saving happens while the source stream is still open, since GDI+ may read the
                // image from it lazily. The hashed name keeps the new file apart from the original
                // until the swap below.
                newFile = Path.GetDirectoryName(file) + "\\" + HashOfString(file) + Path.GetExtension(file);
                img.Save(newFile, System.Drawing.Imaging.ImageFormat.Jpeg);
            }

            if (!String.IsNullOrEmpty(newFile))
            {
                File.Delete(file);
                File.Move(newFile, file);
            }
        }

        /// <summary>
        /// Null and "" both give "". Only the first character changes.
        /// </summary>
        private static string UppercaseFirst(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            else
                return char.ToUpper(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Rejects empty words, words that start or end with a digit, and words whose digit count
        /// is at least length / 2 in integer division. "a1b" has 1 digit and 3 / 2 = 1, so it is
        /// rejected, while "ab1cd" has 1 digit and 5 / 2 = 2, so it is kept. A one-letter word
        /// gives 0 &gt;= 0 and is rejected.
        /// </summary>
        private static bool IsGoodTag(string keyword)
        {
            if (keyword.Length == 0)
            {
                return false;
            }
            else if (Char.IsDigit(keyword[0]))
            {
                // starting with number
                return false;
            }
            else if (Char.IsDigit(keyword[keyword.Length - 1]))
            {
                // ending with number
                return false;
            }
            else
            {
                int digitCount = 0;
                foreach (char ch in keyword)
                {
                    if (Char.IsDigit(ch))
                    {
                        // containing a number
                        digitCount++;
                    }
                }

                if (digitCount >= (keyword.Length / 2))
                {
                    // if more than half the word length is digit
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// In leap years, days after 29 February are shifted back by one, so a date maps to the
        /// same season every year. In non-leap day numbers, 80 is 21 March, 172 is 21 June, 266 is
        /// 23 September and 355 is 21 December, so winter runs from 21 December to 20 March. The
        /// result is title-cased, e.g. "Winter".
        /// </summary>
        private static string DetermineSeason(DateTime date)
        {
            var dayOfYear = date.DayOfYear
                - Convert.ToInt32(DateTime.IsLeapYear(
                    date.Year) && date.DayOfYear > 59);

            string season = string.Format("{0}",
                       dayOfYear < 80 || dayOfYear >= 355 ? "winter" :
                       dayOfYear < 172 ? "spring" :
                       dayOfYear < 266 ? "summer" : "fall");
            return UppercaseFirst(season);
        }

        /// <summary>
        /// Returns true to ask for a stop. EmailToUser polls it before handling each recipient.
        /// </summary>
        public delegate bool IfShouldIStop();
    }
}
