/*
 * Holds one dated folder's date, a file count and its on-disk name; LoadShelfIndex creates these
 * with a count of 0.
 */
using System;

namespace RalveLix
{
    public class FolderDetails
    {
        public DateTime date;
        public int fileCount = 0;
        public string ActualFolderName = string.Empty;

        public FolderDetails(DateTime date, int fileCount, string ActualFolderName)
        {
            this.fileCount = fileCount;
            this.date = date;
            this.ActualFolderName = ActualFolderName;
        }
    }

}
