/*
 * Keeps one browse controller per device identifier in a static dictionary. A controller is built
 * on the first request from the device registered in NPDeviceController, and later requests reuse
 * it. The device's transfer type chooses the helper that is passed to Init or InitAsync. Each
 * controller's InitializationCompleted is passed on through the factory's static event, with the
 * controller as sender. RemoveController unsubscribes, disposes and forgets the controller, so the
 * next request builds a new one.
 */
using System.ComponentModel;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.NPSyncLib;
using System.Collections.Generic;

namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    public class NPBrowseMCControllerFactory
    {
        private static Dictionary<string, NPBrowseRDSController> _controllers = new Dictionary<string, NPBrowseRDSController>();

        /// <summary>
        /// The completed handler that is associated with the controller to be returned when called
        /// back.
        /// </summary>
        public static event AsyncCompletedEventHandler InitializationCompleted;

        /// <summary>
        /// Creates a controller for the specified device identifier.
        /// </summary>
        /// <param name="deviceIdentifier"></param>
        /// <param name="initAsync">true if the initialization should happen asynchronously; otherwise false</param>
        /// <returns>A controller for the corresponding device</returns>
        public static NPBrowseRDSController CreateController(string deviceIdentifier, bool initAsync)
        {
            // A controller is only built when none is cached and the device is known. If neither
            // is true, the lookup at the return throws KeyNotFoundException.
            if (!_controllers.ContainsKey(deviceIdentifier) && NPDeviceController.Instance.Devices.ContainsKey(deviceIdentifier))
            {
                INPBrowseRDSHelperMethods helper = null;
                INPTransfer device = NPDeviceController.Instance.Devices[deviceIdentifier];

                // For any transfer type other than MDS, File or Lifeblog, helper stays null and is
                // passed to Init or InitAsync as null.
                switch (device.TransferType)
                {
                    case ENPTransferType.MDS:
                        helper = new NPMDSBrowseMCHelperMethods(device as NPSyncDevice);
                        break;

                    case ENPTransferType.File:
                    case ENPTransferType.Lifeblog:
                        helper = new NPFileTransferBrowseMCHelperMethods(device as INPSyncDevice);
                        break;
                }

                NPBrowseRDSController browseCtrl = new NPBrowseRDSController(device as INPStorage, NPUIGlobals.ConnectionInfo);
                // The handler is attached before Init or InitAsync is called, so a completion
                // raised during initialization still reaches the factory.
                browseCtrl.InitializationCompleted += new System.ComponentModel.AsyncCompletedEventHandler(browseCtrl_InitializationCompleted);

                if (initAsync)
                {
                    browseCtrl.InitAsync(helper);
                }
                else
                {
                    browseCtrl.Init(helper);
                }

                // The controller is cached only after the Init call returns. If a synchronous Init
                // throws, nothing is stored.
                _controllers.Add(deviceIdentifier, browseCtrl);
            }

            return _controllers[deviceIdentifier];
        }

        public static void RemoveController(string deviceIdentifier)
        {
            if (_controllers.ContainsKey(deviceIdentifier))
            {
                // Stop listening to this event
                _controllers[deviceIdentifier].InitializationCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(browseCtrl_InitializationCompleted);
                // Removing the handler works even with a new delegate instance, because delegates
                // to the same static method compare equal.
                _controllers[deviceIdentifier].Dispose();
                _controllers.Remove(deviceIdentifier);
            }
        }

        static void browseCtrl_InitializationCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // With no subscribers the completion is dropped. Subscribers get the controller that
            // finished as sender.
            if (InitializationCompleted != null)
            {
                InitializationCompleted(sender, e);
            }
        }
    }
}
