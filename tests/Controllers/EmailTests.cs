using System;
using System.IO;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using NPCOMUtilityObjectsLib;
using Xunit;

namespace NokiaPhotos.Tests.Controllers
{
    /// <summary>
    /// Sending by e-mail: NPEmailController hands the mail client only the items whose content
    /// type can be e-mailed. (SendItems itself reads NPUIGlobals.ConnectionInfo, which is WPF and
    /// does not load under Mono; the filter it sends through is SuitableItems.)
    /// </summary>
    public class EmailTests : IDisposable
    {
        private const string MdE = "http://sw.nokia.com/MdE";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "email-" + Guid.NewGuid().ToString("N"));

        public EmailTests()
        {
            Directory.CreateDirectory(_dir);
            // the installed content types, as the installer registers them
            InstallSettings.Import();
            NPCTHelper.Init(new NPConnectionInfoClass { ApplicationName = "NokiaPhotos", MDataStorePath = _dir, RegistryKey = @"Software\Nokia\NokiaPhotos" });
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static IMItem Item(string itemType)
        {
            IMItem item = new MItemClass();
            item.GUID = Guid.NewGuid().ToString("B");
            item.Properties["ItemType", MdE] = itemType;
            return item;
        }

        [Fact]
        public void OnlyShareableItems_AreHandedOn()
        {
            IMEnum items = new MEnumClass();
            IMItem picture = Item("image/jpeg");
            items.Add(Item("application/vnd.nokia.mde.sms"));
            items.Add(picture);
            items.Add(Item("application/x-unknown"));

            IMEnum suitable = new NPEmailController().SuitableItems(items);

            Assert.Equal(1, suitable.Count);
            Assert.Equal(picture.GUID, ((IMItem)suitable[0]).GUID);
        }

        [Fact]
        public void WithNothingSelected_NothingIsHandedOn()
        {
            NPEmailController controller = new NPEmailController();

            Assert.Equal(0, controller.SuitableItems(new MEnumClass()).Count);
            // no mail client was started, so the program may close
            Assert.True(controller.OKToExit());
        }
    }
}
