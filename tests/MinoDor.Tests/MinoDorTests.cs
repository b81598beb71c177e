/*
 * Tests the MinoDor helpers for trial days, offer links and prices, and licence checks.
 * TrialDaysLeft writes a stored registration into the app's local data folder, composes the
 * PrinoTia facade over it and asks TrialHelper for the days left. It then deletes the folder's
 * parent. The licence tests reach private CheckLicense by reflection and point the online check at
 * a local server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin;
using LanvenexServer;
using MinoDor.Helper;
using MinoDor.Model.LanvenexRegistration;
using Newtonsoft.Json;
using PrinoTia;
using PrinoTia.Model.Enums;
using PrinoTia.Model.Models;
using PrinoTia.Model.Registration.Local;
using PrinoTia.Model.Registration.Local.Models;
using Xunit;
using Dialog = MinoDor.Helper.DiscountAndUrlHelper.Dialog;

namespace MinoDor.Tests
{
    public class MinoDorTests
    {
        /// <summary>
        /// A fresh company name per call gives every test its own local data folder; app id 48 and
        /// the promo tag appear in the offer links.
        /// </summary>
        private static AppInformation App(string promoTag, int appId = 48) =>
            new AppInformation { AppName = "Test", CompanyName = "minodor-" + Guid.NewGuid().ToString("N"), AppId = appId, PromoTag = promoTag, Version = 3.2 };

        private static readonly Log Log = new Log(null, "1", target: Path.Combine(Path.GetTempPath(), "minodor-tests.log"), logSystemInformation: false, logAppInformation: false);

        /// <summary>The start sequence's trial days over the registration PrinoTia has stored for the app.</summary>
        private static int TrialDaysLeft(Func<AppInformation, ProgramRegistration> stored, bool testTrial15)
        {
            var app = App("SM-Shop");
            string folder = ApplicationPathHelper.GetApplicationLocalAppDataPath(app);
            try
            {
                var data = new LocalRegistrationData();
                data.ProgramRegistrations.Add(stored(app));
                new LocalRegistrationEndpoint(folder).Write(data);
                // The record is written before Compose so the facade is set up over it;
                // GetDaysLeft itself is given neither the app nor the folder.
                PrinoTiaFacade.Compose(app, CultureInfo.InvariantCulture, Log, PrinoTiaTypeEnum.LiteRegistration, null);
                return TrialHelper.GetDaysLeft(30, testTrial15, Log);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        [Fact]
        public void TestTrial15DoesNotLengthenAnExpiredTrial()
        {
            // First launch was 31 days ago against a 30-day trial, so the trial has run out, and
            // the 15-day flag must not bring the count back above zero.
            Assert.True(TrialDaysLeft(app => new ProgramRegistration(app) { FirstLaunchDateTime = DateTime.UtcNow.AddDays(-31) }, true) <= 0);
        }

        [Fact]
        public void TrialThatCannotBeReadGivesNoDays()
        {
            // A damaged record: the registration has lost its program information.
            Assert.True(TrialDaysLeft(app => JsonConvert.DeserializeObject<ProgramRegistration>("{}"), false) <= 0);
        }

        [Fact]
        public void OfferUrlsAndPricesFollowTheDialogsDiscount()
        {
            // The link holds app id 48, the dialog name in lower-case hyphenated form and the
            // lower-cased promo tag; the special-offer dialog switches the purchase path from full
            // to discount.
            Assert.Equal("https://go.vendor.example/inappadbuyfull/48/trial-within/sm-shop", DiscountAndUrlHelper.GetOfferUrl(App("SM-Shop"), Dialog.TrialWithin));
            Assert.Equal("https://go.vendor.example/inappadbuydiscount/48/trial-expired-specialoffer-portal/sm-portal",
                DiscountAndUrlHelper.GetOfferUrl(App("SM-Portal"), Dialog.TrialExpiredSpecialOffer));

            Assert.Equal("20 %", DiscountAndUrlHelper.GetDiscountPercentage(Dialog.TrialExpiredSpecialOffer));
            Assert.Equal("0 %", DiscountAndUrlHelper.GetDiscountPercentage(Dialog.TrialExpired));
            // 20 % off 29.9 is exactly 23.92, yet 23.9 is expected, so the helper's price is not
            // the plain product.
            Assert.Equal(23.9, DiscountAndUrlHelper.GetOfferPrice(Dialog.TrialExpiredSpecialOffer, 29.9));
            Assert.Equal(40, DiscountAndUrlHelper.GetOfferPrice(Dialog.TrialExpiredSpecialOffer, 50), 6);
            // The donation dialog leaves the price unchanged.
            Assert.Equal(29.9, DiscountAndUrlHelper.GetOfferPrice(Dialog.Donation, 29.9));
        }

        [Fact]
        public void OfferUrlNeedsAppIdAndPromoTag()
        {
            Assert.Throws<ArgumentNullException>(() => DiscountAndUrlHelper.GetOfferUrl(null, Dialog.TrialExpired));
            // App id 0 and a null promo tag are both refused with ArgumentException.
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
                // Hex SHA-256 of a string built from this machine's name but different from it, so
                // both licence files name a machine other than this one.
                string otherMachine = string.Concat(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(Environment.MachineName + "-other")).Select(b => b.ToString("x2")));
                File.WriteAllText(Path.Combine(folder, "cb.license"), "3:" + otherMachine + Environment.NewLine);
                File.WriteAllText(Path.Combine(folder, ".cblicense"), otherMachine);

                var checkLicense = typeof(LanvenexRegistration).GetMethod("CheckLicense", BindingFlags.NonPublic | BindingFlags.Static);
                // CheckLicense(app, null) must refuse the foreign licence and also delete the
                // .cblicense file.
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
                // Url is static, so it stays pointed at this server after the block ends.
                LanvenexRegistration.Url = server.Url;
                Assert.False(await LanvenexRegistration.SerialOnlineCheck("Test", "abcd-1234-efgh", "user@example.com"));
            }
            // An empty serial with a null email throws ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => LanvenexRegistration.SerialOnlineCheck("Test", "", null));
        }
    }
}
