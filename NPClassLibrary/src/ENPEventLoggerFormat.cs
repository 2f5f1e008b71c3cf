/*
 * Bit flags for log entry formatting; values combine by OR, and MessageOnly is zero.
 */
using System;
using Nokia.NokiaPhotos.ClassLibrary;
using Microsoft.Win32;

namespace Nokia.NokiaPhotos.ClassLibrary
{
  [System.FlagsAttribute()]
  public enum ENPEventLoggerFormat
  {
    MessageOnly = 0,
    ExtractAndAddInnerExceptions = 1,
    AddStackTrace = 2,
    AddException = 4
  };
}
