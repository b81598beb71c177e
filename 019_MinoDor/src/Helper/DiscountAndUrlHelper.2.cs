/*
 * Maps each offer dialog to a URL slug and a discount level, and from that level to a display
 * percentage, a purchase function name and an offer price. Every public method that takes a Dialog
 * reads DialogDiscounts first, so changing one entry there changes the percentage, the URL
 * function and the price together. GetOfferUrl fills the four-slot BaseUrl template with the
 * function, app id, dialog slug and promo tag.
 */
using System.Collections.Generic;
using AlbeLix.Models;

namespace MinoDor.Helper
{
    public class DiscountAndUrlHelper
    {
        public enum Dialog
        {
            Donation,
            DonationFunctioUpgrade,
            TrialWithin,
            TrialExpiredSpecialOffer,
            TrialExpired,
            TrialFunctionUpgrade
        }

        /// <summary>
        /// The placeholders are filled in order with the purchase function, app id, dialog slug and
        /// promo tag, and the finished string is lowercased as a whole.
        /// </summary>
        private const string BaseUrl = "https://go.vendor.example/{0}/{1}/{2}/{3}";

        private enum Discount
        {
            None,
            Discount20
        }

        private static readonly Dictionary<Dialog, string> DialogStrings = new Dictionary<Dialog, string>
        {
            {Dialog.Donation, "donation"},
            {Dialog.DonationFunctioUpgrade, "donation-functionupgrade"},
            {Dialog.TrialWithin, "trial-within"},
            {Dialog.TrialExpiredSpecialOffer, "trial-expired-specialoffer"},
            {Dialog.TrialExpired, "trial-expired"},
            {Dialog.TrialFunctionUpgrade, "trial-functionupgrade"}
        };

        /// <summary>
        /// Only TrialExpiredSpecialOffer carries a discount, and every other dialog resolves to
        /// None, so its URL uses the full-price function and its price comes back unchanged.
        /// </summary>
        private static readonly Dictionary<Dialog, Discount> DialogDiscounts = new Dictionary<Dialog, Discount>
        {
            {Dialog.Donation, Discount.None},
            {Dialog.DonationFunctioUpgrade, Discount.None},
            {Dialog.TrialWithin, Discount.None},
            {Dialog.TrialExpiredSpecialOffer, Discount.Discount20},
            {Dialog.TrialExpired, Discount.None},
            {Dialog.TrialFunctionUpgrade, Discount.None}
        };

        private static readonly Dictionary<Discount, string> DiscountPercentage = new Dictionary<Discount, string>
        {
            {Discount.None, "0 %"},
            {Discount.Discount20, "20 %"}
        };

        private static readonly Dictionary<Discount, string> Functions = new Dictionary<Discount, string>
        {
            {Discount.None, "inappadbuyfull"},
            {Discount.Discount20, "inappadbuydiscount"}
        };

        /// <summary>
        /// Keys are compared by exact double equality, so a price must match a listed value
        /// precisely to get its mapped offer price.
        /// </summary>
        internal static readonly Dictionary<double, double> Discount20Prices =
            new Dictionary<double, double>
            {
                {9.9, 7.9},
                {10, 10},
                {12.9, 9.9},
                {14.9, 11.9},
                {19.9, 15.9},
                {29.9, 23.9},
                {30, 23.9},
                {39.9, 31.9}
            };

        public static string GetDiscountPercentage(Dialog dialog)
        {
            var discount = DialogDiscounts[dialog];
            return DiscountPercentage[discount];
        }

        public static string GetOfferUrl(AppInformation appInfo, Dialog dialog)
        {
            if (appInfo == null) throw new System.ArgumentNullException(nameof(appInfo));
            if (appInfo.AppId == 0) throw new System.ArgumentException("AppId is missing in AppInformation");
            if (string.IsNullOrEmpty(appInfo.PromoTag)) throw new System.ArgumentException("PromoTag is missing in AppInformation");
            
            var tag = appInfo.PromoTag.ToLower();
            var dialogString = DialogStrings[dialog];
            // The suffix check runs on the lowercased tag, so a tag "Shop-Portal" also matches and
            // TrialExpired becomes "trial-expired-portal".
            if (tag.EndsWith("-portal")) dialogString += "-portal";
            var discount = DialogDiscounts[dialog];
            var function = Functions[discount];
            // Because of the checks at the top, only a nonzero app id and a non-empty tag reach
            // the template.
            return string.Format(BaseUrl, function, appInfo.AppId, dialogString, appInfo.PromoTag).ToLower();
        }

        public static double GetOfferPrice(Dialog dialog, double originalPrice)
        {
            var discount = DialogDiscounts[dialog];
            // For example, with the special-offer dialog 14.9 maps to 11.9 from the table, while
            // 25 is not listed and falls back to 25 * 0.8 = 20.
            if (discount == Discount.Discount20)
                if (Discount20Prices.ContainsKey(originalPrice))
                    return Discount20Prices[originalPrice];
                else
                    return originalPrice * 0.8;
            return originalPrice;
        }

        /// <summary>
        /// Validity is judged only against the keys of the 20 % table, whatever the dialog.
        /// </summary>
        public static bool IsPriceValid(double price)
        {
            return Discount20Prices.ContainsKey(price);
        }
    }
}
