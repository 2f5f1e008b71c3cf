using System;
using System.Collections.Generic;
using System.Xml;
using Nokia.ElneBex.ConnAPI.Interface_3_1;
using Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI;
using static Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI.FSAPIDefinitions;
using NativeFileSystem = Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI.CONAFileSystem;

namespace Nokia.ElneBex
{
  public partial class CONAFileSystem : IDisposable
  {
    #region Fields
    /// <summary>
    /// The separator char between memory types in the capability file (for example FAT,MMC)
    /// </summary>
    protected static readonly char MEMORYTYPE_SEPARATOR = ',';

    /// <summary>
    /// The delegate is held in a field, not a local, so it stays reachable as long as native code
    /// may call it; a collected delegate would leave the native side calling a dead thunk.
    /// </summary>
    private FileOperationCallbackFunction _callback;

    #endregion Fields

    #region Events
    /// <summary>
    /// Occurs when the execution state of a file is changed, and one of the member in <see  cref="Nokia.ElneBex.FSFunction"/> was specified
    /// as execution condition.
    /// </summary>
    public event EventHandler<CONAFileOperationEventArgs> FileOperation;
    #endregion Events

    #region Properties
    private IntPtr _fileSystem;
    private string _serial;

    /// <summary>
    /// Gets the serial number of the device whose file system has been opened.
    /// </summary>
    public string Serial
    {
      get { return _serial; }
    }

    #endregion Properties

    #region Constructors / Destructors
    /// <summary>
    /// Constructor.
    /// </summary>
    protected CONAFileSystem()
    {}
    #endregion Constructors / Destructors

    #region Initialize Terminate
    /// <summary>
    /// Initialize Connectivity API
    /// </summary>
    /// <remarks>
    /// Call this method to initialize Connectivity API by call <see cref="M:Nokia.ElneBex.CONAFileSystem.Initialize(System.UInt32,System.IntPtr)">Initialize(31, IntPtr.Zero)</see>
    ///
    /// 1) This method must be called before any other methods are called</para>
    ///<para>2) Each call to <see cref="M:Nokia.ElneBex.CONAFileSystem.Initialize(System.UInt32,System.IntPtr)">Initialize</see> must be accompanied by a call to 
    ///<see cref="M:Nokia.ElneBex.CONAFileSystem.Terminate">Terminate</see> when the client no longer requires Connectivity API</para>
    ///<para>3) This method initializes the Connectivity core components</para>
    ///<para>4) You can call this method several times on application level as it is reference counterpart implementation of <see cref="M:Nokia.ElneBex.CONAFileSystem.Terminate">Terminate</see></para>
    /// </remarks>
    public static void Initialize()
    {
      // Each successful call must be matched by a Terminate call.
      uint hRes = NativeFileSystem.FSAPI_Initialize(NativeFileSystem.FSAPI_VERSION_31, IntPtr.Zero);
      ThrowCONAError(hRes);
    }

    /// <summary>
    /// Terminates the use of the Connectivity API
    /// </summary>
    /// <remarks>
    /// Call this method to stop the client from using Connectivity API
    /// 
    /// <para>1) This function should be called once, whenever the clients has completed its use of 
    /// Connectivity API service. The resources allocated for Connectivity API service gets freed.</para>
    /// <para>2) You can call this method several times. The resources allocated to each call to 
    /// <see cref="M:Nokia.ElneBex.CONAFileSystem.Initialize">Initialize</see> are free.</para></remarks>
    public static void Terminate()
    {
      uint hRes = NativeFileSystem.FSAPI_Terminate(IntPtr.Zero);
      ThrowCONAError(hRes);
    }
    #endregion Initialize Terminate

    #region Open/Close
    /// <summary>
    /// Opens a file system from an Enhanced Connectivity Engine connection.
    /// </summary>
    /// <param name="serial">The serial number of the device whose file system should be opened.</param>
    /// <returns>The <see cref="Nokia.ElneBex.CONAFileSystem"/> instance representing specified file system.</returns>
    public static CONAFileSystem Open(string serial)
    {
      CONAFileSystem retVal = new CONAFileSystem();
      IntPtr pFSHandle = IntPtr.Zero;
      uint pwProtocol = 1; //should be 1. This is the only value available according to the documentation.
      uint dwAvail = 0;
      uint hRes = 0;

      // dwAvail is passed by reference and starts at zero.
      hRes = NativeFileSystem.CONAOpenFS(serial, ref pwProtocol, out pFSHandle, ref dwAvail);
      ThrowCONAError(hRes);
      // Serial is set only here, after the open has succeeded.
      retVal._serial = serial;
      retVal._fileSystem = pFSHandle;
      // This runs only after _fileSystem is set, because registration uses the handle. If it
      // throws, the caller never receives the instance, and the finalizer is the only path that
      // reaches Close.
      retVal.RegisterCallback();
      return retVal;
    }

    /// <summary>
    /// Closes a file system.
    /// </summary>
    public void Close()
    {
      // A zero handle means the file system is already closed, or was never opened.
      if (this._fileSystem != IntPtr.Zero)
      {
        // Unregistering must come before CONACloseFS, because it still needs the open handle.
        UnregisterCallback();
        uint hRes = NativeFileSystem.CONACloseFS(this._fileSystem);
        // The handle is cleared before any error is thrown, so a failing close is still never
        // retried and later Close, Dispose or finalizer calls do nothing.
        this._fileSystem = IntPtr.Zero; //set pointer to 0, never close file system twice.
        ThrowCONAError(hRes);
      }
    }

    /// <summary>
    /// Register for async file operation callback.
    /// </summary>
    private void RegisterCallback()
    {
      //Create ne callback delegeate
      _callback = new FileOperationCallbackFunction(this.OnFileOperationCallback);
      uint hRes = NativeFileSystem.CONARegisterFSNotifyCallback(this._fileSystem, PCCSTypeDefinitions.API_REGISTER, _callback);
      ThrowCONAError(hRes);
    }

    /// <summary>
    /// Unregister for async file operation callback.
    /// </summary>
    private void UnregisterCallback()
    {
      NativeFileSystem.CONARegisterFSNotifyCallback(this._fileSystem, PCCSTypeDefinitions.API_UNREGISTER, _callback);
    }

    /// <summary>
    /// Called from Unmanaged CONA when a file system event took place on a file system.
    /// </summary>
    private uint OnFileOperationCallback(uint dwFSFunction, uint dwState, uint dwTransferredBytes, uint dwAllBytes)
    {
      // Handlers run synchronously inside the native callback, so a slow handler holds up the
      // native caller. Values outside FSFunction are cast through unchanged.
      RaiseFileOperationEvent(new CONAFileOperationEventArgs((FSFunction)dwFSFunction, dwState, dwTransferredBytes, dwAllBytes));
      return 0;
    }

    /// <summary>
    /// Raises the <see cref="M:Nokia.ElneBex.CONAFileSystem.FileOperation"/> Event.
    /// </summary>
    /// <param name="args">
    /// The EventArgs object containing information about the event.
    /// </param>
    protected virtual void RaiseFileOperationEvent(CONAFileOperationEventArgs args)
    {
      // Make a temporary copy of the event to avoid possibility of
      // a race condition if the last subscriber unsubscribes
      // immediately after the null check and before the event is raised.
      EventHandler<CONAFileOperationEventArgs> handler = this.FileOperation;

      // Event will be null if there are no subscribers
      if (handler != null)
      {
        // Subscribers run in order on the calling thread; an exception from one stops the rest.
        handler(this, args);
      }
    }

    #endregion Open/Close

    #region Install Application JAVA
    /// <summary>
    /// Installs an application (jar format) on the device.
    /// </summary>
    /// <param name="jarPath">The path to the application that should be installed.</param>
    public void InstallApplicationJava(string jarPath)
    {
      InstallApplicationJava(jarPath, null);
    }
    #endregion Install Application JAVA

    #region GetPut File
    /// <summary>
    /// Transfers a file to the remote device file system.
    /// </summary>
    /// <param name="sourcePath">The path to the local file that should be transfered. If the filename is specified this has to be a folder.</param>
    /// <param name="targetPath">The path on the device file system to which the file will be transfered.</param>
    /// <returns>True if successful. False if fail.</returns>
    /// <example>
    /// <code>
    /// fileSystem.PutFile(@"c:\logo.png","/mystuff");
    /// </code>
    /// </example>
    /// <remarks><para>This is a wrapper for PutFile(string filename, string sourcePath, string targetPath). </para>
    /// <para>If the filename is specified as a part of the sourcePath parameter only (without backslashes), the sourcepath can end with a backslash, for example: "C:\MyYellowFolder\".</para></remarks>
    public bool PutFile(string sourcePath, string targetPath)
    {
      return PutFile(null, sourcePath, targetPath);
    }

    /// <summary>
    /// Transfers a file to the remote device file system.
    /// </summary>
    /// <param name="filename">The filename of the file that should be transfered. This can be left null. If so, the sourcePath parameter must contain the filename</param>
    /// <param name="sourcePath">The path to the local file (or folder if filename is specified) that contains the file that should be transfered.</param>
    /// <param name="targetPath">The path on the device file system to which the file will be transfered</param>
    /// <returns>True if successful. False if fail.</returns>
    /// <example>
    /// Copying a task to a device:
    /// <code>
    /// CONAFileSystem fileSystem;
    /// fileSystem = CONAFileSystem.Open("0049YVL0001");
    /// fileSystem.PutFile("mytask.vcs", "c:\\mystuff\\", "c/system/mail/save/");
    /// </code>
    /// </example>
    /// <seealso cref="M:Nokia.ElneBex.CONAFileSystem.PutFile(System.String,System.String)" />
    public bool PutFile(string filename, string sourcePath, string targetPath)
    {
      uint flags = CONA_DIRECT_PC_TO_PHONE | CONA_RENAME;
      // The flags value is the only difference from GetFile; filename, sourcePath and targetPath
      // are passed in the same order in both directions.
      uint returnValue = NativeFileSystem.CONACopyFile(this._fileSystem, flags, filename, sourcePath, targetPath);
      // Only this one code becomes a false result; every other nonzero code still throws below.
      if (returnValue == 0x80100020) //File access conflict
      {
        return false;
      }
      ThrowCONAError(returnValue);
      return true;
    }

    /// <summary>
    /// Transfers a file from the remote device file system.
    /// </summary>
    /// <param name="filename">The filename of the file that should be transfered. This can be left null. If so, the sourcePath parameter must contain the filename</param>
    /// <param name="sourcePath">The path to the local file (or folder if filename is specified) that contains the file that should be transfered.</param>
    /// <param name="targetPath">The path (or folder if filename is specified) on the device file system to which the file will be transfered</param>
    /// <returns>True if successful. False if fail.</returns>
    public bool GetFile(string filename, string sourcePath, string targetPath)
    {
      uint flags = CONA_DIRECT_PHONE_TO_PC;
      uint returnValue = NativeFileSystem.CONACopyFile(this._fileSystem, flags, filename, sourcePath, targetPath);
      if (returnValue == 0x80100020) //File access conflict
      {
        return false;
      }
      ThrowCONAError(returnValue);
      return true;
    }
    #endregion GetPut File

    #region File Operations
    /// <summary>
    /// Deletes a file from the file system.
    /// </summary>
    /// <param name="filename">The name of the file.</param>
    /// <param name="path">The full path to the file ("c:\\mystuff" for example)</param>
    public void DeleteFile(string filename, string path)
    {
      uint returnValue = NativeFileSystem.CONADeleteFile(this._fileSystem, filename, path);
      ThrowCONAError(returnValue);
    }

    /// <summary>
    /// Determines whether the specified file exists.
    /// </summary>
    /// <param name="path">The folder on the device where the file should be searched for.</param>
    /// <param name="filename">The filename of the file</param>
    /// <returns>True if the file exists. False if not.</returns>
    /// <remarks><para>Only a specified path will be searched for the file. This path will not be defaulted to the current folder even if no path is specified (equalling a null value for path).</para></remarks>
    public bool FileExists(string path, string filename)
    {
      CONAFile[] filesInFolder = GetFiles(path);
      foreach (CONAFile file in filesInFolder)
      {
        // A match is on the name only, ignoring case, so "A.TXT" and "a.txt" count as the same
        // file. If the listing cannot be started, the result is false.
        if (file.Name.Equals(filename, StringComparison.OrdinalIgnoreCase)) //file existence is determined by the file name. Case insensitive.
        {          
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets all the files in the current folder on the device.
    /// </summary>
    public CONAFile[] GetFiles()
    {
      return GetFiles(null);
    }


    /// <summary>
    /// Gets all the files in the specified folder on the device.
    /// </summary>
    /// <returns>An array of <see cref="Nokia.ElneBex.CONAFile">CONA File objects</see> containing information about the files in the folder.</returns>
    public CONAFile[] GetFiles(string path)
    {
      List<CONAFile> files = new List<CONAFile>();
      IntPtr pFindHandle = IntPtr.Zero;

      // Any nonzero result from CONAFindBegin yields an empty array, not an exception, so a folder
      // that cannot be listed looks the same as an empty one.
      uint hRes = NativeFileSystem.CONAFindBegin(this._fileSystem, 0x00, out pFindHandle, path);
      if (hRes == 0) //success
      {
        try
        {
          while (true)
          {
            // A null result is the only way the loop ends; any other failure throws out of
            // FindNextFile.
            CONAFile nextFile = this.FindNextFile(pFindHandle);
            if (ReferenceEquals(nextFile, null))
              break;
            files.Add(nextFile);
          }
        }
        finally
        {
          // The search is always ended, even when FindNextFile throws partway through; in that
          // case the files collected so far are discarded.
          NativeFileSystem.CONAFindEnd(pFindHandle);
        }
      }
      return files.ToArray();
    }

    /// <summary>
    /// Worker function for GetFiles.
    /// </summary>
    /// <param name="hFindHandle">The handle to the search from where to retrieve the next file.</param>
    /// <returns>the file that was found or null if the search has been exhausted.</returns>
    protected unsafe CONAFile FindNextFile(IntPtr hFindHandle)
    {
      CONAFile retVal = null;
      CONAPI_FILE_INFO fileInfo = new CONAPI_FILE_INFO();
      uint hRes = NativeFileSystem.CONAFindNextFile(hFindHandle, &fileInfo);

      // Only the end-of-list code returns null; every other nonzero code throws, so a null result
      // always means the search is exhausted.
      if (hRes == 0) //success (S_OK)
      {
        try
        {
          retVal = CONAFile.Create(fileInfo);
        }
        finally
        {
          // The native info is released even if Create throws. Whatever CONAFile keeps must not
          // point into this structure, which is freed right after.
          NativeFileSystem.CONAFreeFileInfoStructure(&fileInfo);
        }
      }
      else if (hRes == 0x80300000)
      {
        //end of list, stop searching.
        return null;
      }
      else
      {
        ThrowCONAError(hRes);
      }

      return retVal;
    }
    #endregion File Operations

    #region Folder Operations

    /// <summary>
    /// Check if the specified folder exists on the device.
    /// </summary>
    /// <param name="folderName">The name of the folder.</param>
    /// <returns>True if the folder exists on the device. False if not.</returns>
    /// <remarks>Only the current folder will be searched for the specified folder.</remarks>
    public bool FolderExists(string folderName)
    {
      return FolderExists(folderName, null);
    }

    /// <summary>
    /// Check if the specified folder exists on the device.
    /// </summary>
    /// <param name="path">The parent folder of the folder that should be checked for existence.</param>
    /// <param name="folderName">The name of the folder</param>
    /// <returns>True if the folder exists on the device. False if not.</returns>
    /// <remarks>Only a specified folder will be searched for the specified folder. This path will not be defaulted to the current folder even if no path is specified (equalling a null value for path).</remarks>
    public bool FolderExists(string folderName, string path)
    {
      // The parameters here are (folderName, path), the reverse of FileExists(path, filename).
      CONAFolder[] foldersInFolder = GetFolders(path);
      foreach (CONAFolder folder in foldersInFolder)
      {
        // A match is on the name only, ignoring case.
        if (folder.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase)) //folder existence is determined by the file name. Case insensitive.
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets all the sub folders in the current folder on the device.
    /// </summary>
    /// <returns>An array of <see cref="Nokia.ElneBex.CONAFolder">CONA Folder objects</see> containing information about the folders in the folder.</returns>
    /// <remarks>Sub folders of the current folder on the device is returned.</remarks>
    public CONAFolder[] GetFolders()
    {
      return GetFolders(null);
    }

    /// <summary>
    /// Gets all the sub folders from the specified <c>path</c> on the device.
    /// </summary>
    /// <param name="path">The parent folder of the sub directories that should be returned. Null to use of the device's current folder.</param>
    /// <returns>An array of <see cref="Nokia.ElneBex.CONAFolder">CONA Folder objects</see> containing information about the folders in the folder.</returns>
    public CONAFolder[] GetFolders(string path)
    {
      List<CONAFolder> folders = new List<CONAFolder>();
      IntPtr pFindHandle = IntPtr.Zero;
      // Same scheme as GetFiles: a failed start gives an empty array, and the search handle is
      // always closed.
      uint hRes = NativeFileSystem.CONAFindBegin(this._fileSystem, 0x00, out pFindHandle, path);
      if (hRes == 0) //success
      {
        try
        {
          while (true)
          {
            CONAFolder nextFolder = this.FindNextFolder(pFindHandle);
            if (ReferenceEquals(nextFolder, null))
              break;
            folders.Add(nextFolder);
          }
        }
        finally
        {
          NativeFileSystem.CONAFindEnd(pFindHandle);
        }
      }
      return folders.ToArray();
    }

    /// <summary>
    /// Worker function for GetFolders.
    /// </summary>
    /// <param name="hFindHandle">The handle to the search from where to retrieve the next folder.</param>
    /// <returns>The folder item that was found or null if the search has been exhausted.</returns>
    protected unsafe CONAFolder FindNextFolder(IntPtr hFindHandle)
    {
      CONAFolder retVal = null;
      CONAPI_FOLDER_INFO folderInfo = new CONAPI_FOLDER_INFO();
      uint hRes = NativeFileSystem.CONAFindNextFolder(hFindHandle, &folderInfo);

      if (hRes == 0) //success
      {
        try
        {
          retVal = CONAFolder.Create(folderInfo);
        }
        finally
        {
          // Same rule as for files: CONAFolder must not hold references into the freed folder
          // structure.
          NativeFileSystem.CONAFreeFolderInfoStructure(&folderInfo);
        }
      }
      else if (hRes == 0x80300000)
      {
        //end of list, stop searching.
        return null;
      }
      else
      {
        ThrowCONAError(hRes);
      }

      return retVal;
    }

    /// <summary>
    /// Returns the full path to as it is represented by the device
    /// </summary>
    /// <returns>The folder on the device that is current based as of ElneBex's state.</returns>
    public string GetCurrentFolder()
    {
      string currentPath;
      uint returnvalue = NativeFileSystem.CONAGetCurrentFolder(this._fileSystem, out currentPath);
      ThrowCONAError(returnvalue);
      return currentPath;
    }

    /// <summary>
    /// Sets the current folder on the device.
    /// </summary>
    /// <param name="path">The new current folder.</param>
    public void SetCurrentFolder(string path)
    {
      uint returnvalue = NativeFileSystem.CONASetCurrentFolder(this._fileSystem, path);
      ThrowCONAError(returnvalue);
    }

    /// <summary>
    /// Create a folder on the device.
    /// </summary>
    /// <param name="folderName">The name of the new folder to be created</param>
    public void CreateFolder(string folderName)
    {
      // A null targetPath is passed through to the native call as-is.
      CreateFolder(folderName, null);
    }

    /// <summary>
    /// Create a folder on the device.
    /// </summary>
    /// <param name="folderName">The name of the new folder to be created</param>
    /// <param name="targetPath">The parent folder of the folder to be created. If null or empty string, the current folder will be used.</param>
    public void CreateFolder(string folderName, string targetPath)
    {
      uint returnValue = NativeFileSystem.CONACreateFolder(this._fileSystem, folderName, targetPath);
      ThrowCONAError(returnValue);
    }

    /// <summary>
    /// Delete the folder on the device.
    /// </summary>
    /// <param name="folderName">The name of the folder to be deleted. If this parameter is the folder name, the folder and its contents are deleted. 
    /// If this parameter is 0, the method deletes the files contained in the target directory.</param>
    public void DeleteFolder(string folderName)
    {
      // Deletion is recursive: the folder's subfolders are removed as well.
      DeleteFolder(folderName, null);
    }

    /// <summary>
    /// Delete the folder on the device.
    /// </summary>
    /// <param name="folderName">The name of the folder to be deleted. If this parameter is the folder name, the folder and its contents are deleted. 
    /// If this parameter is 0, the method deletes the files contained in the target directory.</param>
    /// <param name="targetPath">The full path towards the folder to be deleted. If null or empty string, the current folder will be used.</param>
    public void DeleteFolder(string folderName, string targetPath)
    {
      const uint flags = CONA_DELETE_FOLDER_WITH_FILES; //Delete the sub folder recursively.
      uint returnValue = NativeFileSystem.CONADeleteFolder(this._fileSystem, folderName, flags, targetPath);
      ThrowCONAError(returnValue);
    }

    /// <summary>
    /// Returns all the memory types of the device. 
    /// </summary>
    /// <returns>A string array containing memory type strings e.g. FAT (built in memory), NAND, XTA, MMC, TSF
    /// For 9210 the memory type returned is MMC.</returns>
    public string[] GetMemoryTypes()
    {
      XmlDocument doc = GetCapabilityDoc();
      return GetMemoryTypes(doc);
    }

    /// <summary>
    /// Returns all the memory types of the device using the device capability XmlDocument doc passed as input in the parameter. 
    /// </summary>
    /// <param name="xmlCapabilityDoc">The XmlDocument containing the device capability.</param>
    /// <returns>A string array containing memory type strings e.g. FAT (built in memory), NAND, XTA, MMC, TSF
    /// For 9210 the memory type returned is MMC.</returns>
    public string[] GetMemoryTypes(XmlDocument xmlCapabilityDoc)
    {
      // The path is relative to the document, so Capability must be the root element. The types
      // come back in document order.
      XmlNodeList nodeList = xmlCapabilityDoc.SelectNodes("Capability/General/Memory");
      // When there are no Memory entries, the result is null, not an empty array; callers must
      // check for it.
      if (nodeList.Count == 0)
        return null;
      string[] memTypesAll = new string[nodeList.Count];
      int i = 0;
      XmlNode memType;
      foreach (XmlElement xmlkey in nodeList)
      {        
        // Each Memory element is expected to have a MemType child.
        memType = xmlkey.SelectSingleNode("MemType"); //get the memory type.
        memTypesAll[i++] = memType.InnerText;
      }
      return memTypesAll;
    }

    /// <summary>
    /// Returns the Memory memtype and Memory size & free memory size of the specified memory type in the device.
    /// </summary>
    /// <param name="memoryType">The memory type.</param>
    /// <returns>The memory type and the size of the device memory - total, free and used as a <see cref="Nokia.ElneBex.CONAMemoryInfo">CONAMemoryInfo</see>. </returns>
    public CONAMemoryInfo GetMemoryInfo(string memoryType)
    {
      long total, used, free;
      // The native call returns free, total and used in that order, but the constructor takes
      // used, free and total; keep both orders in step when editing.
      uint hRes = NativeFileSystem.CONAGetMemoryValues(this._fileSystem, memoryType, out free, out total, out used);
      ThrowCONAError(hRes);
      return new CONAMemoryInfo(used, free, total);
    }

    /// <summary>
    /// Updates all memory values returned by GetDeviceMemoryInfo.
    /// </summary>
    public void RefreshDeviceMemoryValues()
    {
      uint returnValue = NativeFileSystem.CONARefreshDeviceMemoryValues(this._fileSystem);
      ThrowCONAError(returnValue);
    }

    #endregion Folder Operations

    #region Cancel Async operations
    /// <summary>
    /// Cancels async transfer currently ongoing.
    /// </summary>
    public void Cancel()
    {
      // Cancellation acts on the whole file system handle, not on one particular transfer.
      uint returnValue = NativeFileSystem.CONACancel(this._fileSystem);
      ThrowCONAError(returnValue);
    }
    #endregion Cancel Async operations

    #region Capability
    /// <summary>
    /// Retrieves the contents of the capability file for the particular device.
    /// </summary>
    /// <returns>The string containing the XML contents from the capability file.</returns>
    public string GetCapabilityObject()
    {
      string capabilityXML = null;
      CONAPI_FILE_INFO fileInfo = new CONAPI_FILE_INFO();
      unsafe
      {
        byte* pData = null;
      
        try
        {
          fileInfo.pstrName = null; //it is not supported to specify the name and the URI at the same time.
          fileInfo.pstrMIMEType = ConnAPI.Interface_3_1.CommonFunctionsAPI.CommonFunctionsAPI.CONAAllocString("x-obex/capability");
          try
          {
            uint hRes = NativeFileSystem.CONAReadFile(this._fileSystem, &fileInfo, &pData, 0, null);
            ThrowCONAError(hRes);
            // dwFileSize counts bytes, and this constructor decodes them with the system's default
            // ANSI code page. For example, a 1200-byte buffer gives a string of up to 1200
            // characters.
            capabilityXML = new string((sbyte*)pData, 0, fileInfo.dwFileSize);
          }
          finally
          {
            // The MIME string came from CONAAllocString, so it is released with the matching
            // CONAFreeString before the outer cleanup runs.
            ConnAPI.Interface_3_1.CommonFunctionsAPI.CommonFunctionsAPI.CONAFreeString(fileInfo.pstrMIMEType);
            fileInfo.pstrMIMEType = null;
          }
        }
        finally
        {
          //fileInfo.pstrName and fileInfo.pstrURI are not allocated by CONA.
          if ((IntPtr)pData != IntPtr.Zero)
            NativeFileSystem.CONAFreeFileDataMemory(pData);
          NativeFileSystem.CONAFreeFileInfoStructure(&fileInfo);
        }
      }
      return capabilityXML ?? "";
    }

    /// <summary>
    /// Retrieves the contents of the capability file for the particular device.
    /// </summary>
    /// <returns>An XmlDocument instance containing the the contents from the capability file.</returns>
    public XmlDocument GetCapabilityDoc()
    {
      string capabilityXML = this.GetCapabilityObject();
      XmlDocument capabilityDocument = new XmlDocument();
      // With no resolver, no external DTDs or entities are fetched while the document is loaded.
      capabilityDocument.XmlResolver = null;

      //Use LoadXML instead of Load in loading the XmlDocument as Load is not threadsafe,
      //LoadXML is
      capabilityDocument.LoadXml(capabilityXML);
      return capabilityDocument;
    }
    #endregion

    #region Methods


    /// <summary>
    /// Throws an exception describing the error if the call failed.
    /// </summary>
    /// <param name="hRes">An HRESULT that will be tested for error values.</param>
    private static void ThrowCONAError(uint hRes)
    {
      // Every nonzero value counts as a failure, including HRESULT success codes other than zero.
      if (hRes != 0)
      {
        //The reason the server returned.        
        string strError = PCCSErrors.CONAError2String(hRes);
        throw ExceptionHelper.NewMPlatformXmlException(hRes, strError);
      }
    }
    #endregion Methods

    #region Dispose
    /// <summary>
    /// Disposes the fileSystem object after closing the file system connection.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      // After an explicit Dispose, the finalizer does not run Close a second time.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the fileSystem object after closing the file system connection.
    /// </summary>
    ~CONAFileSystem()
    {
      try
      {
        this.Dispose(false);
      }
      catch (Exception)
      {
        // Errors cannot be reported from the finalizer thread.
      }
    }

    /// <summary>
    /// Closes the file system connection.
    /// </summary>
    /// <param name="disposing">True when called from Dispose, false when called from the finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Both Dispose and the finalizer close the same way. Close does nothing once the handle is
      // zero, so repeated disposal is harmless.
      this.Close();
    }
    #endregion Dispose
  }
}
