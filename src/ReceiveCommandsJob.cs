/*
 * Polls a POP3 mailbox for command emails sent from each configured address, turns their bodies
 * into command strings and carries them out against photo files and album folders. DoStuff drives
 * each run: for every address in the semicolon list it calls PullCommands, which goes through
 * GetMessages. GetMessages reads messages newest first, matches sender and subject key, builds the
 * command from the body with ParseCommand and the target path from the subject with
 * ParseCommandParam, deletes handled messages and returns (command, param) pairs. ApplyAllCommands
 * splits each command on ';' and hands every piece to ApplyOneCommand, which dispatches on the
 * text before ':'. When an address yields nothing, LapMinutes is set from a Fibonacci back-off so
 * later runs return at once until it counts down to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using OpenPop.Pop3;
using OpenPop.Mime;
using System.IO;
using System.Reflection;

namespace RalveLix
{
    /// <summary>
    /// ShouldIStop is polled inside the loops over addresses, messages and commands so that a stop
    /// request ends the work between items rather than mid-operation.
    /// </summary>
    public class ReceiveCommandsJob : ParentJobClass, ICronJobWorker
    {
        public ReceiveCommandsJob(string name, int frequencyInSeconds, int occurrence, string mutexToWaitOn)
            : base(name, frequencyInSeconds, occurrence, mutexToWaitOn)
        {
        }

        /// <summary>
        /// Its Data is refreshed with the current InMemoryData on every DoStuff run that is not
        /// skipped by the LapMinutes countdown.
        /// </summary>
        public FolderIndex Index = new FolderIndex();

        /// <summary>
        /// The job is ready only when the address list text is non-empty; the parameter must be an
        /// InMemoryData or the cast throws.
        /// </summary>
        public bool IsReadyToStart(object parameter)
        {
            InMemoryData data = (InMemoryData)parameter;

            if (!string.IsNullOrEmpty(data.userSettings.emailsToSend))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Credentials come from the shared POP account in GlobalCache, and ifStillIndexing is
        /// passed as false, so a command that lacks a required parameter is logged and its message
        /// deleted rather than kept for a retry.
        /// </summary>
        public List<KeyValuePair<string, string>> PullCommands(InMemoryData data, string email, string key)
        {
            return GetMessages(data, GlobalCache.popEmail, GlobalCache.popPassword, GlobalCache.popServer, email, key, false);
        }


        /// <summary>
        /// Index into the Fibonacci sequence used for the back-off; it starts at 1, is set to 3 by
        /// ResetBaseNumber and is raised by GetNextSkipNumber up to a cap of 7.
        /// </summary>
        private int CurrentBasenumber = 1;
        /// <summary>
        /// Number of upcoming DoStuff calls to skip; DoStuff decrements it once per call and the
        /// value is logged as minutes.
        /// </summary>
        public int LapMinutes = 0;
        /// <summary>
        /// Reached only when a command needs a parameter, none was found and ifStillIndexing is
        /// true; in that case the message stays on the server and is read again on a later pass.
        /// </summary>
        internal void AdjustFrequency()
        {
            StaticUtil.SendDebugLog("Need to adjust frequency..");
        }

        public static string NormalizeEmailForPOP3(string email)
        {
            string[] parts = email.Split('@');
            string localupartwithplus = parts[0];
            string[] localparts = localupartwithplus.Split('+');

            return localparts[0] + "@" + parts[1];
        }

        /// <summary>
        /// Compares sender and configured address case-insensitively after trimming both and
        /// normalizing the sender.
        /// </summary>
        private static bool IsSameMailbox(string address, string normalizedFrom)
        {
            // Checked first because NormalizeEmailForPOP3 would throw on a From header without
            // '@'.
            if (address.IndexOf('@') < 0)
            {
                return false;
            }
            return string.Equals(NormalizeEmailForPOP3(address.Trim()), normalizedFrom.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the (command, param) pairs found for one sender. Any exception, from connection,
        /// login or parsing, is caught and logged, and the pairs gathered up to that point are
        /// still returned. ifStillIndexing decides whether a command missing its parameter is kept
        /// on the server or deleted.
        /// </summary>
        public List<KeyValuePair<string, string>> GetMessages(InMemoryData data, string user, string password, string server, string from, string key, bool ifStillIndexing)
        {
            List<KeyValuePair<string, string>> commandList = new List<KeyValuePair<string, string>>();




            // An empty sender returns an empty list without opening a connection.
            if (string.IsNullOrEmpty(from))
            {
                return commandList;
            }

            // The address as configured, including any "+suffix", is kept because
            // ParseCommandParam builds the history file name from it, while matching uses the
            // normalized form.
            string originalFrom = from;
            from = NormalizeEmailForPOP3(from);

            try
            {
                //The client disconnects from the server when being disposed
                using (Pop3Client client = new Pop3Client())
                {
                    // Port 995 with SSL is the standard POP3-over-TLS setup.
                    client.Connect(server, 995, true);
                    client.Authenticate(user, password);

                    // POP3 numbers messages from 1 to the count; under POP3, DeleteMessage only
                    // marks a message during the session, so the numbering stays stable while the
                    // loop walks down from messageCount to 1.
                    int messageCount = client.GetMessageCount();
                    List<Message> messages = new List<Message>(messageCount);
                    //messages are returned from oldest to newest, so loop backwards

                    for (int i = messageCount; i > 0; i--)
                    {
                        // Stopping returns what was collected so far; unread messages stay on the
                        // server for the next pass.
                        if (ShouldIStop)
                        {
                            return commandList;
                        }

                        Message currentMessage = client.GetMessage(i);

                        // Messages with no From address are skipped and left on the server.
                        if (!string.IsNullOrEmpty(currentMessage.Headers.From.Address))
                        {


                            // Only mail from the configured mailbox whose subject contains the
                            // key, compared case-insensitively, is treated as a command;
                            // everything else is left untouched.
                            if (IsSameMailbox(currentMessage.Headers.From.Address, from)
                                    && currentMessage.Headers.Subject.ToLower().Contains(key.ToLower())
                                    )
                            {
                                string textBody = string.Empty;

                                // Only the plain-text part is read; a message that has no such
                                // part, or whose text is empty, is deleted so it is not fetched
                                // again on every poll.
                                MessagePart plainTextPart = currentMessage.FindFirstMessagePartWithMediaType("text/plain");

                                if (plainTextPart != null && plainTextPart.IsText)
                                {
                                    // got text version.
                                    textBody = plainTextPart.GetBodyAsText();

                                    if (string.IsNullOrEmpty(textBody))
                                    {
                                        StaticUtil.SendLog("Couldn't parse email..");
                                        client.DeleteMessage(i);
                                        continue;
                                    }

                                }
                                else
                                {
                                    StaticUtil.SendLog("Mmail have missing text version. Command processing may not work.");
                                    client.DeleteMessage(i);
                                    continue;
                                }

                                string command = string.Empty;
                                string commandParam = string.Empty;
                                if (textBody.Length > 0)
                                {
                                    // Only the first paragraph counts as the command, e.g.
                                    // "!rotate180 beach\r\n\r\nSent from my phone" is cut to
                                    // "!rotate180 beach".
                                    int posOfParams = textBody.IndexOf("\r\n\r\n");
                                    // A body of one paragraph is all command.
                                    if (posOfParams < 0)
                                        posOfParams = textBody.Length;
                                    if (posOfParams >= 0)
                                    {
                                        textBody = textBody.Substring(0, posOfParams);  //Remove parameters, if any..

                                        command = ParseCommand(textBody);

                                        // The parameter comes from the subject and the sender's
                                        // history file, not from the body.
                                        commandParam = ParseCommandParam(data, originalFrom, currentMessage.Headers.Subject); //Command params are up to implementation
                                    }


                                }



                                // An empty command means the body held neither tag words nor a
                                // recognized "!" keyword; such messages are logged and deleted.
                                if (!string.IsNullOrEmpty(command))
                                {
                                    //One of our commands. Needs post parase for params?
                                    bool needParams = false;

                                    // The match is a substring search over the whole combined
                                    // command string, so one piece such as "TAG:" makes the entire
                                    // message need a parameter, e.g. "SPEED:fast;TAG: beach".
                                    foreach (string s in GlobalCache.needParamCommands)
                                    {
                                        if (command.IndexOf(s) >= 0)
                                        {
                                            needParams = true;
                                            break;
                                        }
                                    }

                                    if (needParams)
                                    {
                                        if (!string.IsNullOrEmpty(commandParam))
                                        {
                                            commandList.Add(new KeyValuePair<string, string>(command, commandParam));
                                            client.DeleteMessage(i);
                                        }
                                        else
                                        {
                                            // With ifStillIndexing set, the message is neither
                                            // added nor deleted, so it is picked up again on a
                                            // later pass.
                                            if (ifStillIndexing)
                                            {
                                                AdjustFrequency();
                                            }
                                            else
                                            {
                                                StaticUtil.SendLog(string.Format("Missing parameter for : {0}. Ignoring the command.", command));
                                                client.DeleteMessage(i);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Commands that need no parameter are added with whatever
                                        // parameter was found, possibly empty; ApplyOneCommand
                                        // then sees no FILE: or FOLDER: prefix and has an empty
                                        // path.
                                        commandList.Add(new KeyValuePair<string, string>(command, commandParam));
                                        client.DeleteMessage(i);
                                    }
                                }
                                else
                                {
                                    StaticUtil.SendLog("Command not discovered..");
                                    client.DeleteMessage(i);
                                }

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the loop over the remaining messages does
                // not resume.
                StaticUtil.SendLog(string.Format("GetMessage error: {0}", ex.Message));
            }
            finally
            {

            }

            return commandList;

        }



        /// <summary>
        /// Plain recursive Fibonacci; the repeated work is small because callers pass at most 7.
        /// The index must be 0 or more, since only 0 and 1 end the recursion.
        /// </summary>
        public static int Fibonacci(int index)
        {
            if ((index == 0) || (index == 1))
            {
                return index;
            }
            return Fibonacci(index - 1) + Fibonacci(index - 2);
        }

        /// <summary>
        /// Set to 3 so the next GetNextSkipNumber raises it to 4 and returns Fibonacci(4) = 3.
        /// </summary>
        public void ResetBaseNumber()
        {
            CurrentBasenumber = 3;
        }

        /// <summary>
        /// Advances the base and returns its Fibonacci value, capped at Fibonacci(7) = 13. From a
        /// fresh instance the values are 1, 2, 3, 5, 8, 13, 13...; after a reset they are 3, 5, 8,
        /// 13, 13...
        /// </summary>
        public int GetNextSkipNumber()
        {
            if (CurrentBasenumber >= 7)
            {
                CurrentBasenumber = 7;
            }
            else
            {
                CurrentBasenumber++;
            }

            return Fibonacci(CurrentBasenumber);
        }

        /// <summary>
        /// Each call either spends one unit of the back-off countdown or polls every configured
        /// address and applies the commands found.
        /// </summary>
        void ICronJobWorker.DoStuff(object parameters)
        {

            // While a back-off is pending, the call returns before touching data or the mailbox.
            if (LapMinutes > 0)
            {
                LapMinutes--;
                return;
            }

            InMemoryData data = (InMemoryData)parameters;
            Index.Data = data;

            // Addresses are separated by ';'; empty entries left by a trailing separator are
            // caught by the check below.
            string[] email = data.userSettings.emailsToSend.Split(new char[] { ';' });

            List<KeyValuePair<string, string>> foundCommands;

            foreach (string s in email)
            {
                if (ShouldIStop)
                {
                    break;
                }


                // Blank or invalid entries are logged at debug level and skipped without
                // contacting the server.
                if (string.IsNullOrEmpty(s) || !StaticUtil.IsValidEmail(s))
                {
                    StaticUtil.SendDebugLog(string.Format("Invalid or blank email address: {0}", s));
                    continue;
                }

                foundCommands = new List<KeyValuePair<string, string>>();
                foundCommands = PullCommands(data, s, GlobalCache.SendersKey);

                // Finding commands resets the back-off, so the next empty pass waits only 3 units.
                // With several addresses, each address without commands advances the back-off
                // again and the last such address sets LapMinutes.
                if (foundCommands.Count() > 0)
                {
                    ResetBaseNumber();
                    foreach (KeyValuePair<string, string> command in foundCommands)
                    {
                        if (ShouldIStop)
                        {
                            return;
                        }

                        try
                        {
                            // A failing command is logged and the remaining commands still run.
                            ApplyAllCommands(data, s, command);
                        }
                        catch (Exception ex1)
                        {
                            StaticUtil.SendLog(string.Format("ApplyCommand {0} failed, error: {1}", command.ToString(), ex1.Message));
                        }
                    }


                }
                else
                {
                    // The skip count comes from the Fibonacci back-off; the next-check time below
                    // is computed only for the log messages.
                    LapMinutes = GetNextSkipNumber();
                    string laptime = string.Format("{0} minutes", LapMinutes);

                    DateTime nextCheckTime = DateTime.Now;
                    nextCheckTime = nextCheckTime.AddMinutes(LapMinutes);
                    StaticUtil.SendLog(string.Format("Next check for command will be at: {0}", nextCheckTime.ToLongTimeString()));
                    StaticUtil.SendDebugLog(string.Format("No commands detected. Delaying check for: {0}. Next check for command will be at: {1}", laptime, nextCheckTime.ToLongTimeString()));
                }
            }//end per email address


        }

        public static string[] needParamCommands = new string[] { "TAG:", "ROTATE:", "DELETE:" };


        /// <summary>
        /// Splits a combined command such as "ROTATE:90;SPEED:fast;TAG: beach" into its pieces and
        /// applies each one with the same parameter. Empty pieces, left by the trailing or doubled
        /// ';' that ParseCommand can produce, are dropped first.
        /// </summary>
        public void ApplyAllCommands(InMemoryData data, string email, KeyValuePair<string, string> couple)
        {
            string[] commandList = couple.Key.Split(new char[] { ';' });
            commandList = commandList.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            string feed = string.Empty;

            foreach (string cmd in commandList)
            {
                feed += "<br>" + ApplyOneCommand(data, email, cmd, couple.Value);
            }
        }


        /// <summary>
        /// Passed to StaticUtil.AdjustSpeed as a callback so it can poll the stop flag itself.
        /// </summary>
        public bool IfShouldIStopLocal()
        {
            return ShouldIStop;
        }

        /// <summary>
        /// Runs one command piece such as "ROTATE:90" against the path carried in param as
        /// "FILE:&lt;path&gt;" or "FOLDER:&lt;path&gt;". The keyword before ':' is matched
        /// case-insensitively, and the returned feedback is empty whenever the command is skipped.
        /// </summary>
        public string ApplyOneCommand(InMemoryData data, string email, string cmd, string param)
        {
            string[] cmdAndDir = cmd.Split(':');


            bool isFolder = false;
            string path = string.Empty;

            // FOLDER: is tested first; Replace strips every occurrence of the prefix, and the rest
            // is trimmed to give the path.
            if (param.IndexOf("FOLDER:") >= 0)
            {
                isFolder = true;
                path = param.Replace("FOLDER:", "").Trim();

            }
            else if (param.IndexOf("FILE:") >= 0)
            {
                path = param.Replace("FILE:", "").Trim();
            }


            string feedback = string.Empty;

            switch (cmdAndDir[0].ToLower())
            {
                case "speed":
                    // The text after the colon is the speed word, e.g. "fast" from "SPEED:fast".
                    StaticUtil.AdjustSpeed(data, email, cmdAndDir[1], IfShouldIStopLocal); //Actual speed
                    feedback = string.Format("Adjusted speed to: {0}", cmdAndDir[1]);
                    break;

                // Rotate needs a file path; folder targets are logged and skipped.
                case "rotate":
                    if (string.IsNullOrEmpty(path))
                    {
                        StaticUtil.SendLog("Rotate: Path missing");
                        break;
                    }
                    if (isFolder)
                    {
                        StaticUtil.SendLog(string.Format("Ignoring 'rotate' for folder: {0}", path));
                        break;
                    }
                    // The text after the colon is the angle in degrees, e.g. "180".
                    StaticUtil.RotateImage(path, cmdAndDir[1]);
                    feedback = string.Format("Rotated: {0}, {1} degrees", path, cmdAndDir[1]);
                    break;

                // Delete applies only to single files; the file is moved rather than erased.
                case "delete":
                    if (isFolder)
                    {
                        StaticUtil.SendLog(string.Format("Ignoring 'delete' for folder: {0}", path));
                        break;
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        StaticUtil.SendLog("Delete: Path missing");
                        break;
                    }

                    // Only the file name is kept, so the file lands directly in the deleted folder
                    // under folderFinal regardless of where it came from.
                    string destPath = data.userSettings.folderFinal + "\\Junk Yard\\\\Deleted\\" + Path.GetFileName(path);
                    StaticUtil.EnsureMove(path, destPath, "Deleting-On User's request");
                    feedback = string.Format("Moved: {0}, to deleted folder", path);
                    break;
                case "tag":  //We have the full path here..
                    if (string.IsNullOrEmpty(path))
                    {
                        StaticUtil.SendLog("Tag: Path missing");
                        break;
                    }

                    // The tag text keeps its leading space, e.g. "TAG: beach sunset" becomes "
                    // beach sunset".
                    string tags = cmd.Replace("TAG:", "");

                    if (!isFolder)
                    {
                        // Single-file mode tags the one photo whose path was found in the history
                        // file.
                        string resultTags = StaticUtil.SetTagsWrapper(path, string.Empty, tags, false);
                        StaticUtil.SendLog(string.Format("Tagged single photo: {0}, with keywords: {1}", path, resultTags));
                        feedback = string.Format("Tagged picture: {0}, with keywords: {1}", path, resultTags);
                    }
                    else
                    {
                        //Folder Mode - go thru each photo and tag one by one..

                        string[] files = Directory.GetFiles(path, "*.jpg");
                        // Every .jpg in the folder gets the same tags; resultTags keeps the value
                        // returned for the last file and is only used for logging.
                        string resultTags = string.Empty;
                        foreach (string file in files)
                        {
                            resultTags = StaticUtil.SetTagsWrapper(file, string.Empty, tags, false);
                        }

                        try
                        {
                            // The renamed album path is computed from the tags before anything is
                            // moved.
                            string newFolderPath = PrefixTagToAlbumName(path, tags);
                            bool overwrite = false;


                            // The old index file is located from the first photo's date, before
                            // the photos move. A folder with no .jpg makes files[0] throw, which
                            // the catch below logs, so no rename happens.
                            DateToPathHelper indexHeader = new DateToPathHelper(StaticUtil.GetEligibleDateTime(files[0], ref overwrite), data);
                            string oldIndexFile = indexHeader.GetIndexFileWithFullPath();

                            // If the target album already exists, the photos are merged into it
                            // one by one; a failed move is logged and the rest continue, and the
                            // source folder itself is not moved. Otherwise the whole folder is
                            // renamed in one step.
                            if (Directory.Exists(newFolderPath))
                            {
                                StaticUtil.SendLog(string.Format("Folder already exist: {0}, so merging", newFolderPath));
                                foreach (string file in files)
                                {
                                    try
                                    {
                                        //incoming photo already have a base year path that may differ from the older photo already tagged to the same location..
                                        //To resolve this conflict, we forcefully trim and avoid adding new base year (ie (2010))
                                        newFolderPath = newFolderPath.TrimEnd(new char[] { '\\' }) + "\\";
                                        File.Move(file, newFolderPath + Path.GetFileName(file));
                                        StaticUtil.SendLog(string.Format("Successfully moved: {0}", file));
                                    }
                                    catch
                                    {
                                        StaticUtil.SendLog(string.Format("Trouble moving: {0}", file));

                                    }
                                }
                            }
                            else
                            {
                                Directory.Move(path, newFolderPath);
                            }

                            StaticUtil.SendLog(string.Format("Tagged entire folder & renamed: {0}. With keywords: {1}", path, resultTags));
                            feedback = string.Format("Tagged entire folder & renamed: {0}. With keywords: {1}", path, resultTags);

                            



                            // The index file for the old location is deleted only after the move
                            // or merge has completed without an exception.
                            File.Delete(oldIndexFile);
                            StaticUtil.SendDebugLog(string.Format("Cleared index for: {0}", oldIndexFile));





                        }
                        catch (Exception ex)
                        {
                            // Any failure in renaming, merging or deleting the index is logged
                            // here, and feedback stays empty if it happened before the rename.
                            StaticUtil.SendLog(string.Format("Couldn't rename album or index cleaning failed: {0}. Error: {1}", path, ex.Message));
                        }

                    }


                    break;

                default:
                    StaticUtil.SendLog(string.Format("Error - unrecognize Command: {0} Param: {1}", cmd, param));
                    break;
            }

            return feedback;
        }

        /// <summary>
        /// Builds the album path carrying the tags: the last '-'-separated piece of the folder name
        /// is replaced by " " plus the tag text, or the tag text is appended as a new piece when
        /// the name has no '-'. Apart from what NormalizeForPath changes, "Trip-Old" with tags
        /// "beach, sunset" becomes "Trip- Beach sunset". Only the last path segment changes; the
        /// parent path is kept.
        /// </summary>
        public static string PrefixTagToAlbumName(string path, string tags)
        {
            string normalizedTag = StaticUtil.NormalizeForPath(tags, false);
            normalizedTag = StaticUtil.FirstCharToUpper(normalizedTag); //1st letter captial..

            string[] pathParts = path.Split(new char[] { '\\' });
            string dirtyFolderName = pathParts[pathParts.Length - 1];

            string[] folderParts = dirtyFolderName.Split(new char[] { '-' });
            if (folderParts.Length > 1)
            {


                string lastNamePart = folderParts[folderParts.Length - 1];

                lastNamePart = normalizedTag;
                // Commas become spaces so the tag list reads as words in the folder name.
                lastNamePart = lastNamePart.Replace(", ", " ").Trim().Replace(',', ' ').Trim();
                folderParts[folderParts.Length - 1] = " " + lastNamePart;

            }
            else
            {
                // In this branch the tag text is normalized a second time before the commas are
                // replaced.
                normalizedTag = StaticUtil.NormalizeForPath(normalizedTag, false);

                normalizedTag = normalizedTag.Replace(", ", " ").Trim().Replace(',', ' ').Trim();
                normalizedTag = " " + normalizedTag;
                folderParts = folderParts.Concat(new string[] { normalizedTag }).ToArray();
            }

            // The pieces are rejoined with '-', the first letter is capitalized and the segment is
            // put back into the path.
            pathParts[pathParts.Length - 1] = StaticUtil.FirstCharToUpper(string.Join("-", folderParts));
            return string.Join("\\", pathParts);
        }

        /// <summary>
        /// Turns the first paragraph of a body into a combined command string. For example
        /// "!rotate180 !fast beach sunset" gives ROTATE:180, then SPEED:fast, and the leftover
        /// words become tags: "ROTATE:180;SPEED:fast;TAG: beach sunset". On an exception an empty
        /// string is returned, and GetMessages then deletes the message as not discovered.
        /// </summary>
        public string ParseCommand(string textBody)
        {
            try
            {
                string allparts = textBody;



                // Strips outer newlines and then carriage returns, e.g. "beach\r\n" becomes
                // "beach\r" and then "beach".
                allparts = allparts.Trim(new char[] { '\n' }).Trim(new char[] { '\r' });



                string command = string.Empty;

                // "!delete" anywhere in the text overrides everything else and yields only
                // "DELETE:".
                if (allparts.ToLower().IndexOf("!delete") >= 0)
                {
                    return "DELETE:";
                }

                //SetRotate
                command = ParseForRotate(ref allparts);
                if (!string.IsNullOrEmpty(command))
                {
                    command = command + ";";
                }

                //Set speed if applicable
                command = command + ParseForSpeed(ref allparts);
                // A ';' is added whenever the string is non-empty, so a rotate without a speed
                // gives "ROTATE:90;;"; ApplyAllCommands discards the empty piece.
                if (!string.IsNullOrEmpty(command))
                {
                    command = command + ";";
                }

                // The words left after the keywords were removed become the tag list; if none
                // remain, no TAG piece is added.
                allparts = ParseRemoveInvalidCommand(allparts);
                if (!string.IsNullOrEmpty(allparts))
                {
                    command = command + "TAG: " + allparts;
                }

                return command;


            }
            catch (Exception ex)
            {
                StaticUtil.LogException(MethodInfo.GetCurrentMethod().Name, ex);
            }

            return string.Empty;
        }

        // Interprets the email commands
        public string ParseRemoveInvalidCommand(string text)
        {
            string result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(text)) { return text; }
                // Words are split on spaces only, blanks and duplicates are removed, and any
                // remaining word starting with '!' is dropped, so unknown keywords never become
                // tags.
                var split = text.Split(new[] { ' ' });
                split = split.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                split = split.Select(x => x.Trim()).ToArray();
                split = split.Distinct().ToArray();

                split = split.Where(x => !string.IsNullOrEmpty(x) && x[0] != '!').ToArray(); //remove anything marked with ! here..

                for (int i = 0; i < split.Length; i++)
                {
                    // A trailing "=20" is the quoted-printable code for a space that the text part
                    // left in place, e.g. "beach=20" becomes "beach".
                    if (split[i].IndexOf("=20") == split[i].Length - 3)
                    {
                        split[i] = split[i].Replace("=20", string.Empty);
                    }
                }

                result = string.Join(" ", split);
            }
            catch (Exception ex)
            {
                StaticUtil.LogException(MethodInfo.GetCurrentMethod().Name, ex);
            }

            return result.Trim();
        }

        /// <summary>
        /// Finds the first "!"+key present in the text, case-insensitively, removes it from the
        /// text and returns the mapped command. The keys are listed longer first (slower before
        /// slow, faster before fast) so that "!slower" is not taken as "!slow". Only one speed is
        /// taken per body.
        /// </summary>
        public string ParseForSpeed(ref string text)
        {
            try
            {
                // Empty or null input is returned as it is, and ParseCommand simply appends it.
                if (string.IsNullOrEmpty(text)) { return text; }

                Dictionary<string, string> dict = new Dictionary<string, string>()
                {
                    { "stop", "SPEED:stop" }
                    , { "slower", "SPEED:slower" }
                    , { "slow", "SPEED:slow" }
                    , { "medium", "SPEED:medium" }
                    , { "faster", "SPEED:faster" }
                    , { "fast", "SPEED:fast" }
                };

                foreach (KeyValuePair<string, string> x in dict)
                {
                    string key = x.Key;
                    key = "!" + key;
                    if (text.ToLower().IndexOf(key.ToLower()) >= 0)
                    {
                        // Replace is case-sensitive, so "!FAST" is matched but stays in the text;
                        // ParseRemoveInvalidCommand later drops it because it starts with '!'.
                        text = text.Replace(key, "");
                        return x.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                StaticUtil.LogException(MethodInfo.GetCurrentMethod().Name, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Works like ParseForSpeed: the first matching "!" keyword wins and is removed from the
        /// text. A bare "!rotate" means 90 degrees, and the numbered keys come first so
        /// "!rotate180" is not read as "!rotate".
        /// </summary>
        public string ParseForRotate(ref string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text)) { return text; }

                Dictionary<string, string> dict = new Dictionary<string, string>()
                {
                    { "rotate90", "ROTATE:90" }
                    , { "rotate180", "ROTATE:180" }
                    , { "rotate270", "ROTATE:270" }
                    , { "rotate", "ROTATE:90" }
             };

                foreach (KeyValuePair<string, string> x in dict)
                {
                    string key = x.Key;
                    key = "!" + key;
                    if (text.ToLower().IndexOf(key.ToLower()) >= 0)
                    {
                        text = text.Replace(key, "");
                        return x.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                StaticUtil.LogException(MethodInfo.GetCurrentMethod().Name, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Finds the target path for a command from the subject. Subjects without
        /// Messages.SubjectPleaseTagFolder look up the sender's ".FrameHistory.txt" and return
        /// "FILE:&lt;path&gt;"; subjects with it look up ".History.txt" and return
        /// "FOLDER:&lt;path&gt;". Exceptions such as a subject too short for Substring are logged,
        /// and an empty string is returned.
        /// </summary>
        public string ParseCommandParam(InMemoryData data, string email, string textSubject)
        {
            int posOfParams = -1;

            string subjectKey = string.Empty; // 26634EAA, 192kHz, etc...

            try
            {
                if (!textSubject.Contains(Messages.SubjectPleaseTagFolder))
                {
                    // The tail taken up by the senders key plus two characters is cut off; what
                    // remains, trimmed, is the part that carries the lookup key.
                    posOfParams = textSubject.Length - (GlobalCache.SendersKey.Length + 2); //Minus SendersKey and 2 for the length of ""

                    subjectKey = textSubject.Substring(0, posOfParams).Trim();   //Remove parameters, if any..
                                                                                 //Extract key from subject
                    string KEY = "26634EAA";

                    // The lookup key is read from the subject as the length of the literal in
                    // characters, ending where the trimmed subject prefix ends.
                    KEY = textSubject.Substring(subjectKey.Length - KEY.Length, KEY.Length).Trim();
                    //We have the actual subject, extract Key

                    string getHistory = string.Empty;
                    string[] history = new string[3000];


                    Dictionary<string, string> dictHistory = new Dictionary<string, string>();

                    // The history file name starts with the address as configured, with any
                    // "+suffix" kept.
                    string historyPath = data.globalCache.rootHistoryFolder + email + ".FrameHistory.txt";
                    if (File.Exists(historyPath))
                    {
                        getHistory = File.ReadAllText(historyPath);
                        // The history holds ';'-separated entries in which the text after the
                        // first '=' is the path. Entries are lowercased, so the returned path is
                        // lowercase too. Entries that repeat in any letter case make ToDictionary
                        // throw, which the catch turns into an empty result.
                        history = getHistory.Split(';');
                        history = history.Where(x => !(string.IsNullOrEmpty(x))).ToArray();

                        dictHistory = history.
                                            ToDictionary(key => key.ToLower(), value => value.ToLower());





                        int howmany = dictHistory.Count();
                        foreach (var keyvalue in dictHistory)
                        {
                            var q = keyvalue;
                            // The first entry containing the key, compared case-insensitively,
                            // wins. An entry without '=' makes files[1] throw, which is caught and
                            // ends the lookup with an empty result.
                            if (q.Key.ToLower().IndexOf(KEY.ToLower()) >= 0)
                            {
                                string[] files = q.Key.Split('=');
                                string Params = "FILE:" + files[1];
                                return Params;
                            }
                        }

                    }
                }
                else
                {
                    // In folder mode the key is the text that follows
                    // Messages.SubjectPleaseTagFolder within the trimmed subject prefix.
                    posOfParams = textSubject.Length - (GlobalCache.SendersKey.Length + 2); //Minus SendersKey and 2 for the length of ""

                    subjectKey = textSubject.Substring(0, posOfParams).Trim();   //Remove parameters, if any..
                                                                                 //Extract key from subject

                    string KEY = subjectKey.Substring(subjectKey.IndexOf(Messages.SubjectPleaseTagFolder) + Messages.SubjectPleaseTagFolder.Length).Trim();
                    //We have the actual subject, extract Key

                    string getHistory = string.Empty;
                    string[] history = new string[3000];


                    Dictionary<string, string> dictHistory = new Dictionary<string, string>();

                    // Folder lookups read ".History.txt", a different file from the one
                    // single-photo lookups use.
                    string historyPath = data.globalCache.rootHistoryFolder + email + ".History.txt";
                    if (File.Exists(historyPath))
                    {
                        getHistory = File.ReadAllText(historyPath);
                        history = getHistory.Split(';');
                        history = history.Where(x => !(string.IsNullOrEmpty(x))).ToArray();

                        dictHistory = history.
                                            ToDictionary(key => key.ToLower(), value => value.ToLower());

                        int howmany = dictHistory.Count();
                        foreach (var keyvalue in dictHistory)
                        {
                            var q = keyvalue;
                            // Same first-match rule as the file branch, but the path is returned
                            // with the FOLDER: prefix so ApplyOneCommand works on the whole
                            // folder.
                            if (q.Key.ToLower().IndexOf(KEY.ToLower()) >= 0)
                            {
                                string[] files = q.Key.Split('=');
                                string Params = "FOLDER:" + files[1];
                                return Params;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                StaticUtil.LogException(MethodInfo.GetCurrentMethod().Name, ex);
            }


            // Reached when the history file does not exist, nothing matches or an exception was
            // caught; the caller then treats the command as having no parameter.
            return string.Empty;
        }





    }
}
