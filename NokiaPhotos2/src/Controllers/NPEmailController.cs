using System;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Windows;
using LBContentTypeLib;
using LBEMailServiceLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Controller for sending an EMail with Nokia Photos client
    /// </summary>
    public class NPEmailController
    {
        /// <summary>
        /// Capability number passed to QueryCapability for the shareable check.
        /// </summary>
        private const int ShareableCapability = (int)Nokia.NokiaPhotos.ContentTypes.ELBCTCapability.CanEmail;

        private ILBEMailService emailService;
        private ContentTypeFactoryHelper contentTypeFactory;

        /// <summary>
        /// Sends the given items via Email - opens up the email client (by calling Lifeblog Email) and attaches the items
        /// with the Email. Should be called from STA threads as it exchanges the window messages with TP Email client.
        /// </summary>
        /// <param name="items">The item(s) to be sent.</param>
        public void SendItems(IMEnum items)
        {
            // When no item qualifies, nothing is sent and the email service is never created.
            IMEnum suitableItems = SuitableItems(items);
            if (suitableItems.Count == 0)
            {
                //No suitable items, we can not carry on
                return;
            }
            // The service is created and initialised once, then reused by later calls.
            if (emailService == null)
            {
                emailService = new LBEMailServiceClass();
                emailService.Init(NPUIGlobals.ConnectionInfo);
            }
            string subject = NPResourceUtilities.GetUIString("IDS_EMAIL_SUBJECT");
            //In TP email exe does not exit after closing email client,
            // fire and forget and maintain the reference as long as email client is running
            emailService.Send(suitableItems, subject);
        }

        /// <summary>
        /// Email component should always be called from STA and on the main UI thread
        /// to properly serialise and send the window messages
        /// </summary>
        /// <returns>True if it is safe to exit.</returns>
        public bool OKToExit()
        {
            // Exit is allowed when the service was never started or its client has stopped
            // running.
            if (emailService == null || !emailService.IsRunning())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filter the given items and return only suitable content items, i.e. shareable items
        /// </summary>
        /// <param name="items">The item(s) to be filtered.</param>
        /// <returns>The items which are shareable.</returns>
        public IMEnum SuitableItems(IMEnum items)
        {
            // The result is a new enum, and the input is left unchanged.
            IMEnum ret = new global::Nokia.MPlatform.MItems.MEnumClass();
            if(contentTypeFactory == null)
            {
                // The factory is created on first use and reused.
                contentTypeFactory = new ContentTypeFactoryHelper(true);
            }

            foreach (IMItem item in items)
            {
                INPContentType contentType = contentTypeFactory.CreateForCapability(item, true);
                // Items with no content type are skipped.
                if ((contentType != null) && contentType.QueryCapability(ShareableCapability))
                {
                    ret.Add(item, System.Type.Missing);
                }
            }

            return ret;
        }
    }
}
