namespace Nokia.ElneBex.ConnAPI.Interface_2_0
{
    /// <summary>
    /// Connection media of a device (values of CONAPI_CONSTANTS).
    /// </summary>
    internal enum Media : uint
    {
        CONAPI_MEDIA_IRDA = CONAPI_CONSTANTS.CONAPI_MEDIA_IRDA,
        CONAPI_MEDIA_SERIAL = CONAPI_CONSTANTS.CONAPI_MEDIA_SERIAL,
        CONAPI_MEDIA_BT = CONAPI_CONSTANTS.CONAPI_MEDIA_BLUETOOTH,
        CONAPI_MEDIA_USB = CONAPI_CONSTANTS.CONAPI_MEDIA_USB
    }

    /// <summary>
    /// Device state flags (pairing and trust as in DMAPIDefinitions) and media state flags.
    /// </summary>
    internal enum State : uint
    {
        CONAPI_STATE_UNPAIRED_DEVICE = 0x1,
        CONAPI_STATE_PAIRED_DEVICE = 0x2,
        CONAPI_STATE_PCSUITE_TRUSTED = 0x4,
        CONAPI_STATE_DEVICE_WRONG_MODE = 0x8,
        CONAPI_STATE_MEDIA_ACTIVE = CONAPI_CONSTANTS.CONAPI_MEDIA_ACTIVE,
        CONAPI_STATE_MEDIA_UNACTIVE = CONAPI_CONSTANTS.CONAPI_MEDIA_NOT_ACTIVE
    }

    /// <summary>
    /// Media options: whether the media supports IC.
    /// </summary>
    internal enum Options : uint
    {
        CONAPI_OPTION_IC = CONAPI_CONSTANTS.CONAPI_MEDIA_IC_SUPPORTED,
        CONAPI_OPTION_NO_IC = CONAPI_CONSTANTS.CONAPI_MEDIA_IC_NOT_SUPPORTED
    }
}
