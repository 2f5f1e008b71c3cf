using System.Diagnostics;
using System.Configuration.Install;
using System.ComponentModel;

using Nokia.NokiaPhotos.NPResources;


namespace Nokia.NokiaPhotos.ClassLibrary
{
    /// <summary>
    /// RunInstaller lets installer tools run this class to register the event log source.
    /// </summary>
    [RunInstaller(true)]
    public class NPEventLogSourceInstaller : Installer
    {
        private EventLogInstaller eventLogInstaller;
        public NPEventLogSourceInstaller()
        {
	        //    Create an instance of EventLogInstaller.
            eventLogInstaller = new EventLogInstaller();

	        //    Set the 'Source' of the event log,  to be created.
            eventLogInstaller.Source = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");

	        //    Set the 'Log' which the source refers to. 
	        //    Set the value to "Application" to register with
	        //    the Windows 'Application' event log. 
	        eventLogInstaller.Log = "Application";

            // Add the event log installer to the Installer Collection. 
            Installers.Add(eventLogInstaller);

        }


    }
}
