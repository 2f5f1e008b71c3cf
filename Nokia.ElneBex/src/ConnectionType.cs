/*
 * Bit flags for link types and device modes, combinable with bitwise OR.
 */
using System;


namespace Nokia.ElneBex
{
    [Flags]
    public enum ConnectionType
    {
        None = 0,
        USB = 1,
        Bluetooth = 2,
        Infrared = 4,
        Serial = 8,
        WrongMode = 0x10,
        MTPMode = 0x20,
    }
}
