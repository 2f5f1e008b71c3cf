/*
 * Writes timestamped lines to a ring of numbered log files under BaseDirPath, rotating when the
 * current file would pass MaxFileSize. The current file number lives in the registry:
 * LoadRegSettings reads it and MoveToNextFile writes it back. Each rotation deletes the file it
 * moves to before reuse. FileNames lists the other existing files in the ring.
 */
#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

#endregion

namespace Nokia.ElneBex
{
    /// <summary>
    /// Initial purpose is to log ConnAPI calls and to handle buffered calls in between.
    /// </summary>
    internal class FileLogger
    {
        #region CONSTRUCTORS

        public FileLogger()
        {

        }

        #endregion

        #region CONST FIELDS DEFINITIONS
        #endregion // CONSTS

        #region Properties

        public List<string> FileNames
        {
            get
            {
                List<string> paths = new List<string>();
                // Walks the ring from the file after the current one round to the one before it,
                // skipping the current file. With MaxFileNumber 5 and FileNumber 3, it checks 4,
                // 5, 1, 2, oldest first.
                for (int i = FileNumber + 1; i != FileNumber; ++i)
                {
                    if (i > MaxFileNumber)
                    {
                        i = FirstFileNumber;
                        // The wrap happens inside the body, after the loop condition was checked.
                        // So when FileNumber is 1, this break is what ends the walk.
                        if (i == FileNumber)
                        {
                            break;
                        }
                    }

                    string currFileName = MakeLogFileName(i);

                    if (File.Exists(currFileName))
                    {
                        paths.Add(currFileName);
                    }
                }

                return paths;
            }
        }

        #endregion

        #region RW PUBLIC FIELDS DEFINITIONS
        #endregion // RW PUBLIC FIELDS

        #region RW PROTECTED FIELDS DEFINITIONS
        #endregion // RW PROTECTED FIELDS

        #region RO PROTECTED FIELDS DEFINITIONS
        #endregion // RO PROTECTED FIELDS

        #region RW PRIVATE FIELD DEFINITIONS
        #endregion // RW PRIVATE FIELDS

        #region RO PRIVATE FIELDS DEFINITIONS
        #endregion // RO PRIVATE FIELDS

        #region RO PRIVATE CONSTS DEFINITIONS
        #endregion // RO PRIVATE CONSTS

        protected static readonly int FirstFileNumber = 1;

        public int MaxFileNumber = 5;
        public string Extension = ".txt";
        public string BaseFileName = "log";

        protected int FileNumber = FirstFileNumber;
        public int MaxFileSize;

        public string BaseDirPath;
        public string BaseRegKey;
        public string RegValueCurrentFileNumber;



        //FUNCTIONS DEFINITIONS

        public void LoadRegSettings()
        {
            // A missing value returns the passed default, leaving FileNumber as it was. Null comes
            // back only when the key itself is missing.
            object regValue = Registry.GetValue(BaseRegKey,
                RegValueCurrentFileNumber,
                FileNumber);

            if (regValue != null)
            {
                FileNumber = (int)regValue;
            }
        }

        public void WriteString(string str)
        {
            DateTime currTime = DateTime.Now;

            string text = currTime.ToString() + " " + str;
            // Size is estimated at two bytes per character.
            string logFile = GetNextFittingFile(text.Length * 2);
            using (StreamWriter log = new StreamWriter(logFile, true))
            {
                log.WriteLine(text);
            }
        }

        protected string GetNextFittingFile(int nBytesToAdd)
        {
            string currLogFile = MakeLogFileName(FileNumber);

            // With MaxFileSize 1000, a 950-byte file and 60 bytes to add, 1010 exceeds the limit
            // and the logger rotates.
            if (MaxFileSize != 0) // not limitless
            {
                FileInfo finfo = new FileInfo(currLogFile);
                if (finfo.Exists && finfo.Length + nBytesToAdd > MaxFileSize)
                {
                    this.MoveToNextFile();

                    currLogFile = MakeLogFileName(FileNumber);
                }
            }

            return currLogFile;
        }

        public void MoveToNextFile()
        {
            // Wraps from MaxFileNumber back to FirstFileNumber, for example 5 to 1.
            if (++FileNumber > MaxFileNumber)
            {
                FileNumber = FirstFileNumber;
            }

            Registry.SetValue(BaseRegKey, RegValueCurrentFileNumber, FileNumber);

            // Deletes the reused file so it starts empty, which drops the oldest log.
            File.Delete(MakeLogFileName(FileNumber));
        }


        protected string MakeLogFileName(int nFile)
        {
            // With the defaults this gives names such as log3.txt.
            string fileName = BaseFileName
                + nFile.ToString(CultureInfo.InvariantCulture)
                + Extension;

            return Path.Combine(BaseDirPath, fileName);
        }
    }
}
