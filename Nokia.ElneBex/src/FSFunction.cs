/*
 * File-system operations as uint bit flags. Each member is a distinct power of two from 1 to
 * 0x100000, so a set of operations fits in one value and is tested with bitwise AND.
 */
namespace Nokia.ElneBex
{
    public enum FSFunction : uint
    {
        RefreshDeviceMemoryValues = 1,
        SetCurrentFolder = 2,
        FindBegin = 4,
        CreateFolder = 8,
        DeleteFolder = 0x10,
        RenameFolder = 0x20,
        GetFileInfo = 0x40,
        DeleteFile = 0x80,
        MoveFile = 0x100,
        CopyFile = 0x200,
        RenameFile = 0x400,
        ReadFile = 0x800,
        WriteFile = 0x1000,
        ConnectionLost = 0x2000,
        InstallApplication = 0x4000,
        ConvertFile = 0x8000,
        GetFolderInfo = 0x10000,
        ListApplication = 0x20000,
        UninstallApplication = 0x40000,
        ReadFileInBlocks = 0x80000,
        WriteFileInBlocks = 0x100000,
    }
}
