/*
 * Holds user-facing text as public static strings: email subjects, HTML body fragments and dialog
 * prompts. Several are composite format strings whose numbered placeholders must be filled, for
 * example with string.Format, using as many arguments as the highest index plus one. The fields
 * are neither const nor readonly, so any code in the assembly can reassign them.
 */
namespace RalveLix
{
    internal static class Messages
    {
        public static string SubjectWelcomeMessage = "Hello there!";

        /// <summary>
        /// A verbatim string, so its line breaks and leading newline are part of the HTML.
        /// </summary>
        public static string WelcomeMessage = @"
<p>
Hello there,<br>
Thank you for using GarsaLin!
</p>
<p>
We are thrilled that, you decided to use GarsaLin for your photo organization. Think of GarsaLin as your photo assistant at home, who talks to you by emails. It systematically organizes & TAG your photos based on your replies.
</p>

<p>
Note that this is the only email copied to - Hello@photo-organizer.example so we can recognize your email in case you have any questions.
</p>
<p>
We never share your email with anyone.
</p>
";

        public static string MessageSignature = @"
<p>
P.S - Include <b>!fast</b> / <b>!faster</b> or <b>!slow</b> / <b>!slower</b> / <b>!medium</b> to adjust frequency of these emails. Please go over <a href = 'http://www.photo-organizer.example/sf/faq/'>FAQ question number 15</a> for more commands and some great examples.
</p>
<p>
Happy TAGing :)<br>
Yours truly - garsaLin <br>
www.photo-organizer.example | Hello@photo-organizer.example<br>
www.facebook.com/photoorganizer
</p>";

        /// <summary>
        /// Takes four arguments, {0} to {3}. {0} appears where the folder is named, and {3} stands
        /// on its own line after the paragraph.
        /// </summary>
        public static string MessageTAGAlbum = @"
<p>
Hello there,<br>
Let's add more info to this folder - <b>{0}</b>.<br><br>
There are total <b>{1}</b> photos. I have attached {2}, to help you recall. 
</p>
{3}
";

        /// <summary>
        /// Same four-placeholder layout as MessageTAGAlbum, with {0} shown in quotes as the album
        /// name.
        /// </summary>
        public static string MessageTAGAlbumRename = @"
<p>
Hello there,<br>
Album <b>'{0}'</b> already have a name. If you don't intend to change this name, you can ignore this email.<br>
If you like to change this name? Then just provide new name in your reply. GarsaLin will overwrite the old name.
</p>
<p>
There are total <b>{1}</b> photos. I am attaching {2}, so you know what these photos are about. 
</p>
{3}
";

        /// <summary>
        /// Takes two arguments, and {1} sits between the paragraph and the closing sentence.
        /// </summary>
        public static string MessageTAGPhoto = @"
<p>
Hello there,<br>
Look what I have found. This was clicked on - <b>{0}</b>.<br> 
</p>
{1}
That's it for today. Will send another surprise tomorrow if I find one.
";
        #region Non-modal messages

        public static string MessageWowAllFoldersDone = "All albums that we indexed so far have been shown to you. We will start showing from start again. You can see your TAGs so far, add more.";

        public static string SubjectWowAllFoldersDonw = "Wow all albums were shown to you";

        public static string SubjectWowAllPicturesDone = "Wow all photos were shown to you";

        public static string MessageWowAllPicturesDone = "All pictures that we indexed so far, have been shown to you. We will start showing from start again. You can see your TAGs so far, add more.";

        /// <summary>
        /// Takes two arguments, both wrapped in bold tags; MessageSpeedStopped takes only {0}.
        /// </summary>
        public static string MessageSpeedAdjusted = "Your new speed is - <b>{0}</b>. you will receive TAG emails <b>{1}</b>.";

        public static string MessageSpeedStopped = "Your new speed is - <b>{0}</b>. You will <b>not receive any email</b>. Feel free to start again later, just email with any speed setting.";

        public static string SubjectSpeedAdjusted = "Email frequency adjusted";

        /// <summary>
        /// Opens a paragraph that it does not close, so any text placed after it falls inside that
        /// paragraph.
        /// </summary>
        public static string MessageAlreadyFoundTagsAlbum = @"<p>Existing tags: ";

        public static string MessagePhotosWithMissingDatesFound = @"<p>Hi there,<br> I found some photos, and can not determine when they were taken. I am going to leave them as it is and not move them.</p>";

        public static string SubjectPhotosWithMissingDatesFound = @"Photos with missing dates";

        #endregion

        #region End-user emails

        /// <summary>
        /// Takes one argument, {0}, placed before "years ago".
        /// </summary>
        public static string SubjectPleaseTagPicture = @"Surprise! From {0} years ago";

        #endregion

        public static string SubjectPleaseTagFolder = @"TAG this folder";

        #region Windows messages

        public static string WindowMessageStartNoEmail = "No Email is entered. You won't be able to control GarsaLin remotely. Proceed to organize & *move* photos from Cluttered to Clean folder?";

        /// <summary>
        /// A regular string joined with +, so its \n escapes produce the blank lines between the
        /// numbered points.
        /// </summary>
        public static string WindowMessageStartWithEmail = " * * * FIRST TIME USER CAUTION * * * \n\n" +
"1) GarsaLin will move photos from source folders to organize them at destination folder.\n\n" +
"2) If [Insert keywords in photo header] is checked? Keywords will be inserted in photo headers for instant search.\n\n" +
"First time user? Must read getting started: http://www.photo-organizer.example/sf/getting-started/\n\n" +
"Continue are YOU sure?";
        #endregion
    }
}
