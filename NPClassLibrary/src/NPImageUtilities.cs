using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  public class NPImageUtilities
  {
    [DllImport("Kernel32", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength);

    /// <summary>
    /// Positive steps turn counter-clockwise and negative steps turn clockwise; zero or a missing
    /// file leaves the file untouched.
    /// </summary>
    public static void RotateJPEGFile(string filename, int counterClockwiseSteps, string JPGTRANPath, string tmpPath)
    {
      if (counterClockwiseSteps == 0)
      {
        return;
      }


      int degrees = 0;
      if (counterClockwiseSteps > 0)
      {
        // jpegtran rotates clockwise, so one CCW step becomes 270, two become 180 and three become
        // 90; four or more give zero or a negative angle.
        degrees = 360 - ((counterClockwiseSteps) * 90);
      }

      if (counterClockwiseSteps < 0)
      {
        // A step count of -1 becomes 90 degrees clockwise.
        degrees = -(counterClockwiseSteps * 90);
      }

      if( ! File.Exists(filename))
      {
        return;
      }

      //
      // JPGTRAN cannot rotate the file "in place". Because of that, first we use it to create a rotated temporary file.
      // Then we move the original file to a backup in the %temp% folder of the user, copy the temporary file in its
      // place and delete the backup. If copying or deleting the temporary file fails, the original file is restored
      // from the backup.
      //
      string tmpFilename = tmpPath + Path.GetFileName(Path.GetRandomFileName()) + ".jpg";
      string str = " -rotate {0} -copy all -trim \"{1}\" \"{2}\"";

      string jpgFullFilePath = Path.Combine(JPGTRANPath, "jpegtran.exe");

      // Short paths keep the tool's command line clear of spaces and non-ASCII characters in the
      // source and tool paths.
      string strShortOrigFilename = FileUtilities.GetShortFilePath(filename);
      string strShortJpgFilePath = FileUtilities.GetShortFilePath(jpgFullFilePath);
      string args = String.Format(str, degrees, strShortOrigFilename, tmpFilename);
      Process process = new Process();
      process.StartInfo.FileName = strShortJpgFilePath;
      process.StartInfo.Arguments = args;
      
      process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      process.Start();
      // The result is read only after the tool exits, but its exit code is not checked.
      process.WaitForExit();

      string strTempDir = Path.GetTempPath();

      // random file name for backup
      string strBackupFilename = strTempDir + System.IO.Path.GetRandomFileName();

      // take backup
      if (File.Exists(filename))
      {
        // The original is moved out before the copy, so the copy does not overwrite it and a
        // failure can put it back.
        File.Move(filename, strBackupFilename);
      }

      // flag to see if we could relocate the temporary file in place of the existing file
      bool fExisingFileDeletedOrMoved = false;
      try
      {
        // at this point, we have already move the existing file. the only thing we need to do is to move the 
        // temporary file to its place
        File.Copy(tmpFilename, filename, true);
        File.Delete(tmpFilename);

        // got here without exception? that means everything succeeded 
        fExisingFileDeletedOrMoved = true;
      }
      catch (Exception)
      {
        // restore the original file from the backup
        File.Move(strBackupFilename, filename);
      }

      // The backup is deleted only after the new file is in place and the temporary file is
      // removed.
      if (fExisingFileDeletedOrMoved)
      {
        File.Delete(strBackupFilename);
      }

    }
    /// <summary>
    /// Maps 0 to 3 CCW steps onto EXIF orientation values; note that 1 step maps to Rotate_CCW_270
    /// and 3 to Rotate_CCW_90.
    /// </summary>
    public static ENPExifTiffOrientation ConvertCCWStepsToExifTiffOrientation(int ccwStep)
    {
      switch (ccwStep)
      {
        case 0:
          return ENPExifTiffOrientation.Normal;
        case 1:
          return ENPExifTiffOrientation.Rotate_CCW_270;
        case 2:
          return ENPExifTiffOrientation.Rotate_CCW_180;
        case 3:
          return ENPExifTiffOrientation.Rotate_CCW_90;
        default:
          throw new ArgumentOutOfRangeException("Possible rotate counter clockwise step values: 0, 1, 2, 3");
      }
    }

    /// <summary>
    /// Missing counts as Normal, so images without an orientation tag are treated as unrotated.
    /// </summary>
    public static int ConvertExifTiffOrientationToCCWSteps(ENPExifTiffOrientation exifOrientation)
    {
      switch (exifOrientation)
      {
        case ENPExifTiffOrientation.Missing:
        case ENPExifTiffOrientation.Normal:
          return 0;
        case ENPExifTiffOrientation.Rotate_CCW_90:
          return 1;
        case ENPExifTiffOrientation.Rotate_CCW_180:
          return 2;
        case ENPExifTiffOrientation.Rotate_CCW_270:
          return 3;
        default:
          throw new ArgumentOutOfRangeException("Possible exifOrientation values: 0, 1, 3, 6, 8");
      }
    }


    /// <summary>
    /// Returns the angle named by the enum member, from 0 to 270 degrees.
    /// </summary>
    public static int ConvertExifTiffOrientationToDegrees(ENPExifTiffOrientation exifOrientation)
    {
      switch (exifOrientation)
      {
        case ENPExifTiffOrientation.Missing:
        case ENPExifTiffOrientation.Normal:
          return 0;
        case ENPExifTiffOrientation.Rotate_CCW_90:
          return 90;
        case ENPExifTiffOrientation.Rotate_CCW_180:
          return 180;
        case ENPExifTiffOrientation.Rotate_CCW_270:
          return 270;
        default:
          throw new ArgumentOutOfRangeException("Possible exifOrientation values: 0, 1, 3, 6, 8");
      }
    }


  }
}
