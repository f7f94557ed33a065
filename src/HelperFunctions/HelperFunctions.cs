/*
 * Runs a console menu that asks for file names and calls static System.Drawing helpers that read,
 * write, rotate and draw on images. Two string values are kept in bitmap property items with ids
 * 0x9c9c and 0x9c9e, stored as UTF-16 bytes. GetEXIFData reads them, and SetEXIFData and
 * SetEXIFDataOnBitMap write them. RotateFlip chains the two: it reads the values, rotates, then
 * writes them onto a clone. Each helper that returns a Bitmap hands it to the caller, who must
 * dispose it, and in the menu only options 2, 3 and 4 call a helper.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Runtime.Serialization;
using OpenPop.Mime;

namespace HelperFunctions
{
    public class HelperFunctions
    {

        /// <summary>
        /// Loops until endSignal is set by option 7, by the end of input, or by an answer starting
        /// with n. Each continue inside the switch goes straight back to the menu and skips the
        /// closing question.
        /// </summary>
        public static void NC_Main(string[] args)
        {
            bool endSignal = false;

            string function = string.Empty;
            string sourceFileName = string.Empty, destinationFileName = string.Empty;

            string comments = string.Empty, tags = string.Empty;
            string popUsername = string.Empty, popPassword = string.Empty;
            string popServerAddress = string.Empty, searchEmail = string.Empty;


            while (!endSignal)
            {
                Console.WriteLine("Helper Functions C# Demo");
                Console.WriteLine("1. TextOverlay");
                Console.WriteLine("2. GetEXIFData");
                Console.WriteLine("3. SetEXIFData");
                Console.WriteLine("4. RotateFlip");
                Console.WriteLine("5. GetMessages");
                Console.WriteLine("6. DeleteMessages");
                Console.WriteLine("7. Exit");
                Console.WriteLine("Type 1-7 to select a function:");

                // Console.ReadLine returns null when input ends, and the null case below treats
                // that like option 7.
                function = Console.ReadLine();
                switch (function)
                {
                    case "1": //TextOverlay
                        {
                            Console.WriteLine("Enter the source image file name:");
                            sourceFileName = Console.ReadLine();
                            // A missing source file prints a message and returns to the menu
                            // without asking whether to go on.
                            if (!File.Exists(sourceFileName))
                            {
                                Console.WriteLine("Source file not found, please try again.");
                                continue;
                            }

                            Console.WriteLine("Enter the destination image file name:");
                            destinationFileName = Console.ReadLine();

                            Console.WriteLine("Enter the overlay text:");
                            function = Console.ReadLine();

                            Console.WriteLine("File saved successfully!");
                        }
                        break;

                    case "2": //GetEXIFData
                        {
                            Console.WriteLine("Enter the source image file name:");
                            sourceFileName = Console.ReadLine();
                            if (!File.Exists(sourceFileName))
                            {
                                Console.WriteLine("Source file not found, please try again.");
                                continue;
                            }

                            // When the extension is not .jpg or .jpeg, both outputs come back
                            // empty, so both "No ... found" lines are printed.
                            GetEXIFData(sourceFileName, out comments, out tags);

                            if (!string.IsNullOrEmpty(comments))
                                Console.WriteLine("Comments: " + comments);
                            else
                                Console.WriteLine("No comments found.");

                            if (!string.IsNullOrEmpty(tags))
                                Console.WriteLine("Tags: " + tags);
                            else
                                Console.WriteLine("No tags found.");
                        }

                        break;

                    case "3": //SetEXIFData
                        {
                            Console.WriteLine("Enter the source image file name:");
                            sourceFileName = Console.ReadLine();
                            if (!File.Exists(sourceFileName))
                            {
                                Console.WriteLine("Source file not found, please try again.");
                                continue;
                            }

                            Console.WriteLine("Enter the destination image file name:");
                            destinationFileName = Console.ReadLine();

                            Console.WriteLine("Enter the comments to save:");
                            comments = Console.ReadLine();
                            Console.WriteLine("Enter the tags to save:");
                            tags = Console.ReadLine();

                            // GDI+ keeps the source file open until the bitmap is disposed, so
                            // saving to the source path itself fails. The using block releases the
                            // file after the save.
                            using (Bitmap img = SetEXIFData(sourceFileName, comments, tags))
                            {
                                img.Save(destinationFileName);
                            }

                            Console.WriteLine("File saved successfully!");
                        }
                        break;

                    case "4": //RotateFlip
                        {
                            Console.WriteLine("Enter the source image file name:");
                            sourceFileName = Console.ReadLine();
                            if (!File.Exists(sourceFileName))
                            {
                                Console.WriteLine("Source file not found, please try again.");
                                continue;
                            }

                            Console.WriteLine("Enter the destination image file name:");
                            destinationFileName = Console.ReadLine();

                            // The rotation is fixed to a 90 degree turn followed by a horizontal
                            // flip, and the user is not asked for a type.
                            using (Bitmap img = RotateFlip(sourceFileName, RotateFlipType.Rotate90FlipX))
                            {
                                img.Save(destinationFileName);
                            }

                            Console.WriteLine("File saved successfully!");
                        }
                        break;

                    case "5": //GetMessages
                        {
                            Console.WriteLine("Enter the POP3 user name:");
                            popUsername = Console.ReadLine();
                            Console.WriteLine("Enter the POP3 password:");
                            popPassword = Console.ReadLine();
                            Console.WriteLine("Enter the POP3 server address:");
                            popServerAddress = Console.ReadLine();
                            Console.WriteLine("Enter the e-mail address to search for (optional):");
                            searchEmail = Console.ReadLine();

                            Console.WriteLine("Retrieving messages, please wait...");
                        }
                        break;

                    case "6": //DeleteMessages
                        {
                            Console.WriteLine("Enter the POP3 user name:");
                            popUsername = Console.ReadLine();
                            Console.WriteLine("Enter the POP3 password:");
                            popPassword = Console.ReadLine();
                            Console.WriteLine("Enter the POP3 server address:");
                            popServerAddress = Console.ReadLine();
                            Console.WriteLine("Enter the e-mail address to search for (optional):");
                            searchEmail = Console.ReadLine();

                            Console.WriteLine("Retrieving messages, please wait...");
                        }
                        break;

                    // Falls through to option 7, and continue then reaches the loop test with
                    // endSignal true, so the loop ends.
                    case null: //End of input
                    case "7": //Exit
                        endSignal = true;
                        continue;

                    default:
                        Console.WriteLine("Invalid function, please try again.");
                        continue;
                }

                Console.WriteLine("Do you want to continue? Y/N");
                function = Console.ReadLine();
                // Any answer not starting with n or N keeps the loop running, including an empty
                // answer. The end of input ends it.
                if (function == null || function.ToLower().StartsWith("n"))
                    endSignal = true;
            }
        }

        /// <summary>
        /// Only a ".jpg" or ".jpeg" extension, in any letter case, is read. Any other extension
        /// returns two empty strings without opening the file.
        /// </summary>
        public static void GetEXIFData(string fileName, out string comments, out string tags)
        {
            // The existence check runs before the extension check, so a missing file throws even
            // when its extension would have given empty results.
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Image file not found.", fileName);

            //check for file type
            if (String.Compare(Path.GetExtension(fileName), ".jpg", true) != 0 && String.Compare(Path.GetExtension(fileName), ".jpeg", true) != 0)
            {
                comments = string.Empty;
                tags = string.Empty;
                return;
            }

            PropertyItem pt = null;

            // Disposing the bitmap at the end of this block releases the file before the method
            // returns.
            using (Bitmap img = new Bitmap(fileName))
            {
                try
                {
                    // 40092 is the decimal form of 0x9c9c, the id the setters write, so this reads
                    // back what SetEXIFData stores. GetPropertyItem throws when the id is absent,
                    // and the catch turns that, or any decode failure, into an empty string.
                    pt = img.GetPropertyItem(40092);
                    comments = Encoding.Unicode.GetString(pt.Value);
                    // Stored values may carry nul padding: bytes 61 00 62 00 00 00 decode to
                    // "ab\0" and trim to "ab". Leading nuls are stripped too.
                    comments = comments.Trim(new char[] { '\0' });
                }
                catch
                {
                    comments = string.Empty;
                }

                // Tags are read in their own try, so a missing comment item does not stop this
                // read; 40094 equals 0x9c9e.
                try
                {
                    pt = img.GetPropertyItem(40094);
                    tags = Encoding.Unicode.GetString(pt.Value);
                    tags = tags.Trim(new char[] { '\0' });
                }
                catch
                {
                    tags = string.Empty;
                }
            }
        }

        /// <summary>
        /// Keeps the two text values across a rotation. It reads them with GetEXIFData, rotates a
        /// freshly opened bitmap in place, then writes them onto a clone through
        /// SetEXIFDataOnBitMap. For a non-JPEG file the read gives empty strings, so empty values
        /// are written.
        /// </summary>
        public static Bitmap RotateFlip(string fileName, RotateFlipType rotateFlipType)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Image file not found.", fileName);

            Bitmap rotated = null;
            string comments = string.Empty, tags = string.Empty;

            GetEXIFData(fileName, out comments, out tags);

            using (Bitmap img = new Bitmap(fileName))
            {
                img.RotateFlip(rotateFlipType);
                // The clone is what gets returned, so the result stays valid after img is
                // disposed.
                rotated = SetEXIFDataOnBitMap(img, comments, tags);
            }

            return rotated;
        }

        /// <summary>
        /// Returns a clone of image that carries the two values, and leaves the passed image
        /// unchanged and owned by the caller. Existing items are looked up on image and their Len,
        /// Type and Value replaced. comments and tags must not be null, because Replace and
        /// GetBytes are called on them.
        /// </summary>
        public static Bitmap SetEXIFDataOnBitMap(Bitmap image, string comments, string tags)
        {
            PropertyItem pt = null;
            byte[] data = null;
            // Commas become semicolons, so "cat,dog" is stored as "cat;dog".
            tags = tags.Replace(',', ';');

            // Cloning first means every SetPropertyItem call below changes bmp and not the
            // caller's image.
            Bitmap bmp = (Bitmap)image.Clone();

            // Encoding.Unicode gives UTF-16 little-endian with no terminator: "hi" becomes 68 00
            // 69 00, so Len is 4.
            data = Encoding.Unicode.GetBytes(comments);
            try
            {
                // GetPropertyItem throws when the id is absent, and the catch then builds a new
                // item instead.
                pt = image.GetPropertyItem(0x9c9c);
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
            }
            catch
            {
                // PropertyItem has no public constructor, so one is created without running any
                // constructor, and Id, Len, Type and Value are then all assigned by hand.
                pt = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                pt.Id = 0x9c9c;
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
            }
            // SetPropertyItem adds the item, or replaces one with the same id.
            bmp.SetPropertyItem(pt);

            data = Encoding.Unicode.GetBytes(tags);
            try
            {
                pt = image.GetPropertyItem(0x9c9e);
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
            }
            catch
            {
                pt = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                pt.Id = 0x9c9e;
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
            }
            bmp.SetPropertyItem(pt);

            return bmp;
        }

        /// <summary>
        /// Rotates a freshly opened bitmap in place and returns a clone of it, without the read and
        /// re-apply of the two text values that RotateFlip performs.
        /// </summary>
        public static Bitmap old_RotateFlip(string fileName, RotateFlipType rotateFlipType)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Image file not found.", fileName);

            Bitmap rotated = null;

            using (Bitmap img = new Bitmap(fileName))
            {
                img.RotateFlip(rotateFlipType);
                rotated = (Bitmap)img.Clone();
            }

            return rotated;
        }

        /// <summary>
        /// Writes the two values onto a bitmap opened from the file and returns that same bitmap,
        /// not a copy. The file stays open until the caller disposes it, and nothing is saved to
        /// disk here. comments and tags must not be null.
        /// </summary>
        public static Bitmap SetEXIFData(string fileName, string comments, string tags)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Image file not found.", fileName);

            PropertyItem pt = null;
            byte[] data = null;
            tags = tags.Replace(',', ';');

            Bitmap bmp = new Bitmap(fileName);

            data = Encoding.Unicode.GetBytes(comments);

            // The set call sits inside the try, so any failure in it, and not only a missing id,
            // also leads to the catch, which builds a new item and sets it.
            try
            {
                pt = bmp.GetPropertyItem(0x9c9c);
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
                bmp.SetPropertyItem(pt);
            }
            catch
            {
                pt = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                pt.Id = 0x9c9c;
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
                bmp.SetPropertyItem(pt);
            }

            // The tag item follows the same steps with id 0x9c9e, using tags whose commas are
            // already semicolons.
            data = Encoding.Unicode.GetBytes(tags);
            try
            {
                pt = bmp.GetPropertyItem(0x9c9e);
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
                bmp.SetPropertyItem(pt);
            }
            catch
            {
                pt = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
                pt.Id = 0x9c9e;
                pt.Len = data.Length;
                pt.Type = 1;
                pt.Value = data;
                bmp.SetPropertyItem(pt);
            }

            return bmp;
        }

        /// <summary>
        /// Draws text over a copy of the image and returns the new bitmap, leaving the file
        /// unchanged. The copy is a new blank bitmap of the same size, so no property items of the
        /// source are carried over.
        /// </summary>
        public static Bitmap TextOverlay(string fileName, string text, int fontHeight)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Image file not found.", fileName);

            Bitmap output = null;

            using (Bitmap img = new Bitmap(fileName))
            {
                output = new Bitmap(img.Width, img.Height);

                using (Graphics graphics = Graphics.FromImage(output))
                {
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                    // Passing explicit width and height draws the image at its pixel size. Without
                    // them, a DPI difference between the source and the target could scale it.
                    graphics.DrawImage(img, 0, 0, img.Width, img.Height);

                    // The font family requested is Courier, and fontHeight is taken in points. A
                    // value of zero or less makes the Font constructor throw.
                    using (Font arialFont = new Font("Courier", fontHeight))
                    {
                        // Text starts 320 pixels from the left edge at the top, so on an image 320
                        // pixels wide or narrower none of it is visible.
                        PointF stringPoint = new PointF(320, 0);
                        graphics.DrawString(text, arialFont, Brushes.Beige, stringPoint);
                    }
                }
            }

            return output;
        }
    }
}
