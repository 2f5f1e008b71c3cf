// Stand-in for the MPlatform transfer host's part with 021's sharing-service plug-in, as an example program:
// it creates the plug-in as 016's transfer factory creates a registered class, initialises it with a client of
// the service address given as its first argument, sends a picture to a channel, lists the media and fetches
// the sent picture back.
// Usage: MOviShareTransferHost <service address> <user> <password> <channel title> <picture.jpg>
using System;
using System.IO;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MOviShareTransfer;
using Nokia.MPlatform.MTransfer;
using Nokia.PCFramework.OviShareNet;

namespace MOviShareTransferHost
{
    public static class Program
    {
        private const string NsMdE = "http://sw.nokia.com/MdE";
        private const string NsTransferItem = "http://www.nokia.com/Me2e/ns/transfer#item";

        public static void Main(string[] args)
        {
            OviShareNet oviShare = new OviShareNet();
            oviShare.Initialize(MOviShareTransferEnum.OVI_SHARE_API_KEY, MOviShareTransferEnum.OVI_SHARE_SECRET_KEY,
                args[0], MOviShareTransferEnum.SERVER_RESPONSE_TIMEOUT);
            if (!oviShare.LogIn(args[1], args[2]))
            {
                throw new Exception("OviShare login failed");
            }
            Channel channel = oviShare.GetContributableChannels().channels.Find(c => c.channelTitle == args[3]);

            // The class and assembly that the plug-in's registration names (InprocServer32 Class and Assembly)
            Type type = Type.GetType("Nokia.MPlatform.MOviShareTransfer.MOviShareTransfer, Nokia.MPlatform.MOviShareTransfer");
            IMTransfer transfer = (IMTransfer)Activator.CreateInstance(type, true);
            ((IMOviShareTransferInit)transfer).Init(new MItemClass(), oviShare, channel);

            MItem picture = new MItemClass();
            picture.Properties["URI", NsMdE] = Path.GetFullPath(args[4]);
            picture.Properties["ItemType", NsMdE] = "image/jpeg";
            MEnum send = new MEnumClass();
            send.Add(picture);
            transfer.Send(send, 0);
            Console.WriteLine("sent " + args[4]);

            // Channels and pictures; the picture to fetch is the listed one with the sent picture's title
            MEnum fetch = new MEnumClass();
            foreach (MItem item in transfer.Enum(0, null))
            {
                Console.WriteLine("listed " + item.Properties["ItemType", NsMdE] + " " + item.Properties["RemoteID", NsTransferItem]
                    + " " + item.Properties["Title", NsMdE]);
                if ((string)item.Properties["Title", NsMdE] == Path.GetFileNameWithoutExtension(args[4]))
                {
                    fetch.Clear();
                    fetch.Add(item);
                }
            }
            transfer.Fetch(fetch, 0);
            foreach (MItem item in fetch)
            {
                Console.WriteLine("fetched " + item.Properties["URI", NsMdE]);
            }
        }
    }
}
