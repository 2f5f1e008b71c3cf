using System;
using System.Collections.Generic;
using System.Runtime;
using System.Windows.Media.Imaging;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// Checks before a large image operation that enough memory is free: one MemoryFailPoint per
  /// copy, each throwing InsufficientMemoryException when the memory is not there. With
  /// ManualDispose set the fail points are handed back to the caller, else they are released at
  /// once and null is returned.
  /// </summary>
  public static class NPMemoryManagementUtils
  {
    public static bool ManualDispose { get; set; }

    public static List<MemoryFailPoint> CheckEnoughMemAvailable(BitmapSource source, int times)
    {
      if (source == null)
      {
        return null;
      }
      int bitsPerPixel = source.Format.BitsPerPixel > 0 ? source.Format.BitsPerPixel : 32;
      long bytes = (long)source.PixelWidth * source.PixelHeight * bitsPerPixel / 8;
      int megabytes = (int)(bytes / (1024 * 1024));
      if (megabytes == 0)
      {
        megabytes = 1;
      }
      return CheckEnoughMemAvailable(megabytes, times);
    }

    public static List<MemoryFailPoint> CheckEnoughMemAvailable(int megabytes, int times)
    {
      List<MemoryFailPoint> failPoints = new List<MemoryFailPoint>();
      try
      {
        for (int i = 0; i < times; i++)
        {
          failPoints.Add(new MemoryFailPoint(megabytes));
        }
      }
      catch (Exception)
      {
        foreach (MemoryFailPoint mfp in failPoints)
        {
          mfp.Dispose();
        }
        throw;
      }
      if (ManualDispose)
      {
        return failPoints;
      }
      foreach (MemoryFailPoint mfp in failPoints)
      {
        mfp.Dispose();
      }
      return null;
    }
  }
}
