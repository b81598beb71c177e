using System;
using System.Windows;

namespace MinoDor.Model.TipScreen
{
    public class TipScreenParameter
    {
        public AlbeLix.Models.AppInformation AppInformation { get; set; }

        public LordaNia.Language Language { get; set; }

        public bool ShowSupportFeature { get; set; } = true;

        public string Feature1Key { get; set; }

        public string Feature2Key { get; set; }

        public string Feature3Key { get; set; }

        public string Feature4Key { get; set; }

        public string Feature5Key { get; set; }

        public bool ShowUpdateFeature { get; set; } = true;

        public double Price { get; set; }

        public string OverrideWebsiteLink { get; set; }

        public Uri ImageUri { get; set; }

        public bool ShowNoAdvertisementFeature { get; set; } = true;

        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterOwner;
    }
}
