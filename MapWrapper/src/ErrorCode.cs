namespace MapWrapper
{
    /// <summary>
    /// Result of the engine's init, begin_*, poll_* and cancel_* calls, cast from the native value.
    /// </summary>
    public enum ErrorCode
    {
        none = 0,
        MC_NO_ERROR = none,
    }
}
