/*
 * Plain settings object for a tip screen, filled through public auto-properties after
 * construction; only ShowTestimonial and WindowStartupLocation carry non-default initial values.
 */
using System;
using AlbeLix.Models;
using LordaNia;

namespace MinoDor.Model.TipScreen
{
    public partial class TipScreenParameter
    {
        #region Properties

        public AppInformation AppInformation { get; set; }
        public string Feature1Key { get; set; }
        public string Feature2Key { get; set; }
        public string Feature3Key { get; set; }
        public string FunctionLimitationTelemetryKey { get; set; }
        public Uri ImageUri { get; set; }
        public Language Language { get; set; }
        public string OverrideWebsiteLink { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// Off by default here, whereas TrialScreenParameter turns it on.
        /// </summary>
        public bool ShowTestimonial { get; set; } = false;
        public System.Windows.WindowStartupLocation WindowStartupLocation { get; set; } = System.Windows.WindowStartupLocation.CenterOwner;
        #endregion
    }
}
