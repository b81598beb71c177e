/*
 * Carries the prices, purchase links, trial day counts and feature keys that both trial windows
 * copy into their screens.
 */
using System.Collections.Generic;

namespace PritaNix.View.TrialScreen
{
    public class TrialScreenParameter
    {
        public string PriceWithDiscount { get; set; }
        public string PriceWithoutDiscount { get; set; }

        public string WebsiteLinkWithDiscount { get; set; }
        public string WebsiteLinkWithoutDiscount { get; set; }

        public int DaysLeft { get; set; }
        public int MaxDays { get; set; }

        /// <summary>
        /// Starts as an empty list, so a default parameter gives a collapsed feature list rather
        /// than a null one.
        /// </summary>
        public List<string> FeatureKeyList { get; set; } = new List<string>();
    }
}
