namespace Nokia.NokiaPhotos.ClassLibrary
{
  /// <summary>
  /// Error codes start at 47001 and are numbered one after another.
  /// </summary>
  public enum ENPMPlatformSynchronizationErrors : int
  {
    CONAPI_ERROR = 47001,
    CONAPI_FUNC_NOT_FOUND = 47002,                  // Connection API link failed
    CONAPI_NOT_INITIALIZED = 47003,
    CONAPI_ALLOCATE_FAILED = 47004,
    DEVICE_OUT_OF_MEMORY = 47005,                   // out of memory
    CONNECTION_LOST = 47006,                        // Connection closed because a loss of connectivity
    TIMEOUT = 47007,                                // timeout on transport channel
    FOLDER_ALREADY_EXISTS = 47008                   // folder already exists in device
  }

  /// <summary>
  /// Members match the EXIF/TIFF Orientation tag values, with 0 meaning the tag is absent; the
  /// mirrored orientations have no member.
  /// </summary>
  public enum ENPExifTiffOrientation
  {
    //
    // Missing on JPEG/TIFF Exif blocks.
    //
    Missing = 0,

    //
    // The Image is shown as it was originally recorded.
    //
    Normal = 1,
    TopLeft = Normal,
    eENPExifTiffOrientation_RotatedNormal = Normal,

    //
    // 180 degree rotated
    //
    Rotate_CCW_180 = 3,

    //
    // 270 degree CCW rotated
    //
    Rotate_CCW_270 = 8,

    //
    // 90 degree CCW rotated
    //
    Rotate_CCW_90 = 6
  }

}
