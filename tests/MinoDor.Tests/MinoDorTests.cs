using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Models;
using LanvenexServer;
using MinoDor.Helper;
using MinoDor.Model.LanvenexRegistration;
using Xunit;
using Dialog = MinoDor.Helper.DiscountAndUrlHelper.Dialog;

namespace MinoDor.Tests
{
    public class MinoDorTests
    {
        private static AppInformation App(string promoTag, int appId = 48) =>
            new AppInformation { AppName = "Test", CompanyName = "minodor-" + Guid.NewGuid().ToString("N"), AppId = appId, PromoTag = promoTag, Version = 3.2 };

        [Fact]
        public void OfferUrlsAndPricesFollowTheDialogsDiscount()
        {
            Assert.Equal("https://go.vendor.example/inappadbuyfull/48/trial-within/sm-shop", DiscountAndUrlHelper.GetOfferUrl(App("SM-Shop"), Dialog.TrialWithin));
            Assert.Equal("https://go.vendor.example/inappadbuydiscount/48/trial-expired-specialoffer-portal/sm-portal",
                DiscountAndUrlHelper.GetOfferUrl(App("SM-Portal"), Dialog.TrialExpiredSpecialOffer));

            Assert.Equal("20 %", DiscountAndUrlHelper.GetDiscountPercentage(Dialog.TrialExpiredSpecialOffer));
            Assert.Equal("0 %", DiscountAndUrlHelper.GetDiscountPercentage(Dialog.TrialExpired));
            Assert.Equal(23.9, DiscountAndUrlHelper.GetOfferPrice(Dialog.TrialExpiredSpecialOffer, 29.9));
            Assert.Equal(40, DiscountAndUrlHelper.GetOfferPrice(Dialog.TrialExpiredSpecialOffer, 50), 6);
            Assert.Equal(29.9, DiscountAndUrlHelper.GetOfferPrice(Dialog.Donation, 29.9));
        }

        [Fact]
        public void OfferUrlNeedsAppIdAndPromoTag()
        {
            Assert.Throws<ArgumentNullException>(() => DiscountAndUrlHelper.GetOfferUrl(null, Dialog.TrialExpired));
            Assert.Throws<ArgumentException>(() => DiscountAndUrlHelper.GetOfferUrl(App("SM-Shop", 0), Dialog.TrialExpired));
            Assert.Throws<ArgumentException>(() => DiscountAndUrlHelper.GetOfferUrl(App(null), Dialog.TrialExpired));
        }

        [Fact]
        public void LicenceOfAnotherMachineIsRefusedAndAnOldOneRemoved()
        {
            var app = App("SM-Shop");
            string folder = ApplicationPathHelper.GetApplicationLocalAppDataPath(app);
            Directory.CreateDirectory(folder);
            try
            {
                string otherMachine = string.Concat(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(Environment.MachineName + "-other")).Select(b => b.ToString("x2")));
                File.WriteAllText(Path.Combine(folder, "cb.license"), "3:" + otherMachine + Environment.NewLine);
                File.WriteAllText(Path.Combine(folder, ".cblicense"), otherMachine);

                var checkLicense = typeof(LanvenexRegistration).GetMethod("CheckLicense", BindingFlags.NonPublic | BindingFlags.Static);
                Assert.False((bool)checkLicense.Invoke(null, new object[] { app, null }));
                Assert.False(File.Exists(Path.Combine(folder, ".cblicense")));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public async Task LicenceServerRefusesEveryCode()
        {
            using (var server = new LicenseServer())
            {
                LanvenexRegistration.Url = server.Url;
                Assert.False(await LanvenexRegistration.SerialOnlineCheck("Test", "abcd-1234-efgh", "user@example.com"));
            }
            await Assert.ThrowsAsync<ArgumentNullException>(() => LanvenexRegistration.SerialOnlineCheck("Test", "", null));
        }
    }
}
