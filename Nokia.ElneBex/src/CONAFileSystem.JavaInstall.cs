using System;
using System.IO;
using System.Runtime.InteropServices;
using Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI;
using static Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI.FSAPIDefinitions;

namespace Nokia.ElneBex
{
  public partial class CONAFileSystem
  {
    /// <summary>
    /// Installs a Java application (jar, with an optional jad in the same folder) from the PC on
    /// the device.
    /// </summary>
    public unsafe void InstallApplicationJava(string jarPath, string jadPath)
    {
      string jarName = Path.GetFileName(jarPath);
      string jadName = jadPath == null ? null : Path.GetFileName(jadPath);
      fixed (char* pJar = jarName)
      fixed (char* pJad = jadName)
      {
        CONAPI_APPLICATION_JAVA app = new CONAPI_APPLICATION_JAVA();
        app.pstrFileNameJar = pJar;
        app.pstrFileNameJad = pJad;
        uint hRes = CONAApplicationInstallation.CONAInstallApplication(this._fileSystem, CONA_APPLICATION_TYPE_JAVA, new IntPtr(&app),
          CONA_DIRECT_PC_TO_PHONE, Path.GetDirectoryName(jarPath), null);
        ThrowCONAError(hRes);
      }
    }
  }
}
