/*
 * Runs an online print order end to end against a local print server. The constructor registers
 * one provider with two prices for a single size and writes the server's list address to the
 * registry's UrlOverride value, which is where the code under test finds its providers.
 * SelectProvider and then OpenOrder bring a controller through the steps in the order the wizard
 * needs them: provider chosen and its description loaded, customer fields filled, new order, items
 * added, processing started. The tests then finish the order and inspect the sessions the provider
 * recorded. Dispose stops the server and removes the registry key and the temp folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Nokia.NokiaPhotos.Controllers.OnlinePrinting;
using PrintServiceServer;
using Xunit;

namespace NokiaPhotos.Tests.Web
{
    /// <summary>
    /// An online print order as the print wizard (XpressPrintController) runs it: the provider list
    /// from the registry's UrlOverride, the provider's description, registration, the order, the
    /// image uploads and the closing of the session, against a local print service.
    /// </summary>
    public class OnlinePrintingTests : IDisposable
    {
        /// <summary>
        /// The key is deleted both before set-up and in Dispose, so each test starts with only the
        /// UrlOverride value written here.
        /// </summary>
        private const string OnlinePrintingKey = @"Software\Nokia\NokiaPhotos\OnlinePrinting";
        private readonly PrintServer _server = new PrintServer();
        private readonly PrintProvider _provider;
        /// <summary>
        /// The GUID gives each test instance its own folder, so runs never share image files;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "print-order-" + Guid.NewGuid().ToString("N"));

        public OnlinePrintingTests()
        {
            // This is the only provider until a test adds another, so it is the one the manager
            // selects by default, as SelectProvider asserts.
            _provider = _server.AddProvider("7", "photoprint-test", "Photo Print", "Finland");
            // Prices are keyed by size and paper type; the Glossy price of 0.25 is the figure the
            // first test's order total is built from.
            _provider.AddPrice("s10", "10 x 15", "q1", "Glossy", 0.25m);
            _provider.AddPrice("s10", "10 x 15", "q2", "Matte", 0.30m);
            // Passing false means no exception is thrown when the key is absent, so set-up also
            // works on a machine with no earlier run.
            Registry.CurrentUser.DeleteSubKeyTree(OnlinePrintingKey, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(OnlinePrintingKey))
                key.SetValue("UrlOverride", _server.ListUrl);
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            _server.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(OnlinePrintingKey, false);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void OrderOfTwoImagesIsUploadedAndSubmitted()
        {
            byte[] first = Jpeg(1), second = Jpeg(2);
            OnlinePrintingController ctrl = OpenOrder(first, second);

            // Uploads the added images and closes the session; the session must already have been
            // started by OpenOrder.
            ServerResponse finished = ctrl.FinishOrder(false);

            Assert.True(finished.Success, finished.MessageToUser);
            Assert.Equal(OrderInfo.ENPOrderStatus.Finished, ctrl.OrderInfo.Status);
            PrintSession session = Assert.Single(_provider.Sessions);
            // Closed and not aborted marks a normal end of the session.
            Assert.True(session.Closed && !session.Aborted);
            // Two glossy copies of the first image and one of the second give 3 × 0.25 = 0.75,
            // compared to three decimal places.
            Assert.Equal(0.75, ctrl.OrderInfo.TotalAsDouble, 3);
            // Files arrive in the order the items were added, with their bytes as written to disk.
            Assert.Equal(new[] { first, second }, session.Files.ConvertAll(f => f.Data));
            Assert.Equal(new[] { 2, 1 }, session.Files.ConvertAll(f => f.Copies));
        }

        [Fact]
        public void ImageTheProviderRejectsFailsTheOrderAndAbortsTheSession()
        {
            // The second array is not built by Jpeg. The assertions show that the provider refuses
            // it and that the whole order fails, even though the first image was accepted.
            OnlinePrintingController ctrl = OpenOrder(Jpeg(1), new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            ServerResponse finished = ctrl.FinishOrder(false);

            Assert.False(finished.Success);
            Assert.Contains("is not a JPEG image", finished.MessageToUser);
            Assert.Equal(OrderInfo.ENPOrderStatus.Failed, ctrl.OrderInfo.Status);
            PrintSession session = Assert.Single(_provider.Sessions);
            // A refused upload still leaves the session closed, but marked as aborted.
            Assert.True(session.Closed && session.Aborted);
        }

        [Fact]
        public void RegistrationMissingAMandatoryFieldIsRefused()
        {
            OnlinePrintingController ctrl = SelectProvider();
            // Only the name field is filled and email stays empty, so StartProcessingOrder refuses
            // the order and the provider records no session.
            ctrl.GetCustomerInfo().VisibleBasicItems.Find(i => i.Id == "name").UserValue = "Anna";
            ctrl.NewOrder();
            string image = WriteImage("a.jpg", Jpeg(1));
            ctrl.AddItemToOrder(image, image, "10 x 15", "Glossy", 1);

            ServerResponse started = ctrl.StartProcessingOrder();

            Assert.False(started.Success);
            Assert.Equal("Customer information is missing email", started.MessageToUser);
            Assert.Equal(OrderInfo.ENPOrderStatus.Failed, ctrl.OrderInfo.Status);
            Assert.Empty(_provider.Sessions);
        }

        [Fact]
        public void ProviderChosenLastTimeIsChosenAgainOnTheNextStart()
        {
            // A second provider is needed so that the saved choice differs from the default first
            // one.
            _server.AddProvider("8", "photoprint-second", "Second Print", "Finland");
            ServiceProviderManager first = new ServiceProviderManager();
            Assert.True(first.Init());
            first.SelectedProvider = "Second Print";
            // Stores the choice; the fresh manager's Init below reads it back.
            first.SaveSelection();

            ServiceProviderManager next = new ServiceProviderManager();

            Assert.True(next.Init());
            Assert.Equal("Second Print", next.SelectedProvider);
        }

        [Fact]
        public void NewOrderHasNoImagesToSend()
        {
            OrderController order = new OrderController();
            order.NewOrder();

            Assert.Equal(0, order.ImagesToSend());
        }

        /// <summary>
        /// Picks the provider as the wizard's provider tab does and loads its description.
        /// </summary>
        private OnlinePrintingController SelectProvider()
        {
            ServiceProviderManager manager = new ServiceProviderManager();
            Assert.True(manager.Init());
            Assert.Equal("Photo Print", manager.SelectedProvider);

            OnlinePrintingController ctrl = new OnlinePrintingController();
            ctrl.Init();
            // Provider and country come from the manager, so its Init must have succeeded first.
            ServerResponse selected = ctrl.SelectServiceProvider(manager.GetSelectedServiceProvider(), manager.GetSelectedCountry());
            Assert.True(selected.Success, selected.MessageToUser);
            // Paper types for a size come from the prices added in the constructor, in the order
            // they were added.
            Assert.Equal(new[] { "Glossy", "Matte" }, ctrl.AvailablePaperTypes("10 x 15"));
            return ctrl;
        }

        /// <summary>
        /// Orders two copies of the first image and one of the second on glossy paper and starts
        /// the session.
        /// </summary>
        private OnlinePrintingController OpenOrder(byte[] first, byte[] second)
        {
            OnlinePrintingController ctrl = SelectProvider();
            // Every visible basic field gets a value (an address-shaped one for email, a name
            // otherwise), so registration passes its mandatory-field check.
            foreach (AddressItem item in ctrl.GetCustomerInfo().VisibleBasicItems)
                item.UserValue = item.Id == "email" ? "anna@example.org" : "Anna";
            ctrl.NewOrder();
            string firstPath = WriteImage("first.jpg", first), secondPath = WriteImage("second.jpg", second);
            ctrl.AddItemToOrder(firstPath, firstPath, "10 x 15", "Glossy", 2);
            ctrl.AddItemToOrder(secondPath, secondPath, "10 x 15", "Glossy", 1);

            // This must succeed here, so that the tests' FinishOrder acts on a started order.
            ServerResponse started = ctrl.StartProcessingOrder();
            Assert.True(started.Success, started.MessageToUser);
            return ctrl;
        }

        private string WriteImage(string name, byte[] data)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static byte[] Jpeg(byte n)
        {
            // Bytes 4 and 5 hold n, so Jpeg(1) and Jpeg(2) differ and the uploaded files can be
            // told apart.
            return new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, n, n, 0xFF, 0xD9 };
        }
    }
}
