/*
 * Settings object for a trial screen, filled through public auto-properties. Besides the tip
 * screen's fields it carries DaysLeft, MaxDays and an optional introduction key, and it has no
 * image.
 */
using AlbeLix.Models;
using LordaNia;

namespace MinoDor.Model.TrialScreen
{
    public partial class TrialScreenParameter
    {
        #region Properties

        public AppInformation AppInformation { get; set; }
        /// <summary>
        /// Stored exactly as given; this class does not relate it to MaxDays.
        /// </summary>
        public int DaysLeft { get; set; }
        public string Feature1Key { get; set; }
        public string Feature2Key { get; set; }
        public string Feature3Key { get; set; }
        public string FunctionLimitationTelemetryKey { get; set; }
        public Language Language { get; set; }
        public int MaxDays { get; set; }
        public string OptionalIntroductionKey { get; set; }
        public string OverrideWebsiteLink { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// On by default, the reverse of TipScreenParameter.
        /// </summary>
        public bool ShowTestimonial { get; set; } = true;
        public System.Windows.WindowStartupLocation WindowStartupLocation { get; set; } = System.Windows.WindowStartupLocation.CenterOwner;
        #endregion
    }
}
