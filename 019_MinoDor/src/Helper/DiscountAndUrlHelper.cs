/*
 * Maps each purchase dialog to a URL tag and a discount level, and from that derives the shown
 * discount percentage, the offer URL and the offer price. Lookups chain: a Dialog gives a Discount
 * through DialogDiscounts, and that Discount then picks the percentage text or the URL function
 * segment. Only TrialExpiredSpecialOffer carries the 20 % level. All methods are static and keep
 * no state beyond the read-only tables.
 */
using System;
using System.Collections.Generic;
using AlbeLix.Models;

namespace MinoDor.Helper
{
    /// <summary>
    /// Every member must have an entry in both DialogStrings and DialogDiscounts, or the dictionary
    /// lookups throw KeyNotFoundException.
    /// </summary>
    public enum Dialog
    {
        Donation,
        DonationFunctioUpgrade,
        TrialWithin,
        TrialExpiredSpecialOffer,
        TrialExpired,
        TrialFunctionUpgrade
    }

    public class DiscountAndUrlHelper
    {
        /// <summary>
        /// The placeholders are filled in order with the function segment, the app id, the dialog
        /// tag and the promo tag.
        /// </summary>
        private const string BaseUrl = "https://go.example/{0}/{1}/{2}/{3}";
        
        private static readonly Dictionary<Dialog, string> DialogStrings = new Dictionary<Dialog, string>
        {
            {Dialog.Donation, "donation"},
            {Dialog.DonationFunctioUpgrade, "donation-functionupgrade"},
            {Dialog.TrialWithin, "trial-within"},
            {Dialog.TrialExpiredSpecialOffer, "trial-expired-specialoffer"},
            {Dialog.TrialExpired, "trial-expired"},
            {Dialog.TrialFunctionUpgrade, "trial-functionupgrade"}
        };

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
            {Discount.Discount20, "20 %"},
        };

        private static readonly Dictionary<Discount, string> Functions = new Dictionary<Discount, string>
        {
            {Discount.None, "inappadbuyfull"},
            {Discount.Discount20, "inappadbuydiscount"}
        };

        /// <summary>
        /// None leaves prices unchanged; Discount20 switches the price table, the percentage text
        /// and the URL function.
        /// </summary>
        private enum Discount
        {
            None,
            Discount20
        }

        public static string GetDiscountPercentage(Dialog dialog)
        {
            var discount = DialogDiscounts[dialog];
            return DiscountPercentage[discount];
        }

        public static string GetOfferUrl(AppInformation appInfo, Dialog dialog)
        {
            if (appInfo == null)
                throw new ArgumentNullException(nameof(appInfo));

            // An AppId of 0 is treated as unset.
            if (appInfo.AppId == 0)
                throw new ArgumentException("AppId is missing in AppInformation");

            if (string.IsNullOrEmpty(appInfo.PromoTag))
                throw new ArgumentException("PromoTag is missing in AppInformation");

            var productCode = appInfo.PromoTag.ToLower();

            var tag = DialogStrings[dialog];
            // The check runs on the lowercased tag, so "Shop-PORTAL" also matches.
            if (productCode.EndsWith("-portal"))
                tag += "-portal";

            var discountCode = DialogDiscounts[dialog];            
            var function = Functions[discountCode];

            // Example: AppId 42, PromoTag "Shop-Portal" and TrialExpiredSpecialOffer give a URL
            // ending in "inappadbuydiscount/42/trial-expired-specialoffer-portal/shop-portal",
            // because the whole result is lowercased.
            return string.Format(BaseUrl, function, appInfo.AppId, tag, appInfo.PromoTag).ToLower();
        }

        /// <summary>
        /// Keys must match the original price exactly as a double; for example, 12.9 maps to 9.9.
        /// </summary>
        internal static readonly Dictionary<double, double> Discount20Prices = new Dictionary<double, double>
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

        public static double GetOfferPrice(Dialog dialog, double originalPrice)
        {
            if (DialogDiscounts[dialog] == Discount.Discount20)
            {
                // A price not in the table is cut by 20 %, so 17 becomes about 13.6.
                return Discount20Prices.ContainsKey(originalPrice) ? Discount20Prices[originalPrice] : originalPrice * 0.8;
            }
            
            return originalPrice;
        }

        public static bool IsPriceValid(double price)
        {
            // True only for the eight listed prices, whatever the dialog.
            return Discount20Prices.ContainsKey(price);
        }
    }
}
