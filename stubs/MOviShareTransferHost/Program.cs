// Stand-in for the MPlatform transfer host's part with 021's sharing-service plug-in, as an example program:
// it creates the plug-in's transfer enumerator as 016's transfer factory creates a registered class, hands it a
// config with the user name and password, takes the publish transfer of the given channel from the transfers it
// returns, sends the pictures to it in turn, lists the media and fetches the first picture back. The plug-in
// reaches the service at the address of the registry value OviShareUrlOverride (HKCU\Software\Nokia\NokiaPhotos).
// Usage: MOviShareTransferHost <user> <password> <channel title> <picture.jpg>...
using System;
using System.IO;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;

namespace MOviShareTransferHost
{
    public static class Program
    {
        private const string NsMdE = "http://sw.nokia.com/MdE";

        public static void Main(string[] args)
        {
            // The class and assembly that the plug-in's registration names (InprocServer32 Class and Assembly)
            Type type = Type.GetType("Nokia.MPlatform.MOviShareTransfer.MOviShareTransferEnum, Nokia.MPlatform.MOviShareTransfer");
            IMTransferEnum transferEnum = (IMTransferEnum)Activator.CreateInstance(type, true);
            MItem config = new MItemClass();
            config.Properties["username", MTransferConstants.TRANSFER_CONFIG_NS] = args[0];
            config.Properties["password", MTransferConstants.TRANSFER_CONFIG_NS] = args[1];

            // One publish transfer per contributable channel, named "Ovi Share (<user>): <channel title>"
            IMTransfer transfer = null;
            foreach (IMTransferInfo info in transferEnum.GetTransfers(config))
            {
                if (info.Type == "publish" && info.Name.EndsWith(": " + args[2]))
                {
                    transfer = (IMTransfer)info;
                }
            }

            for (int i = 3; i < args.Length; i++)
            {
                MItem picture = new MItemClass();
                picture.Properties["URI", NsMdE] = Path.GetFullPath(args[i]);
                picture.Properties["ItemType", NsMdE] = "image/jpeg";
                MEnum send = new MEnumClass();
                send.Add(picture);
                transfer.Send(send, 0);
                Console.WriteLine("sent " + args[i]);
            }

            // Channels and pictures; the picture to fetch is the listed one with the first picture's title
            MEnum fetch = new MEnumClass();
            foreach (MItem item in transfer.Enum(0, null))
            {
                Console.WriteLine("listed " + item.Properties["ItemType", NsMdE] + " " + item.Properties[MTransferConstants.TRANSFER_ITEM_PROPERTY_REMOTEID, MTransferConstants.TRANSFER_ITEM_NS]
                    + " " + item.Properties["Title", NsMdE]);
                if ((string)item.Properties["Title", NsMdE] == Path.GetFileNameWithoutExtension(args[3]))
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
