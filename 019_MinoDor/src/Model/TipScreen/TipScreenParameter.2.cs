/*
 * Adds tip screen options: the support, update and no-advertisement features default to shown, and
 * the two feature keys start as null.
 */
using System;
using System.Windows;

namespace MinoDor.Model.TipScreen
{
    public partial class TipScreenParameter
    {
        public bool ShowSupportFeature { get; set; } = true;

        public string Feature4Key { get; set; }

        public string Feature5Key { get; set; }

        public bool ShowUpdateFeature { get; set; } = true;

        public bool ShowNoAdvertisementFeature { get; set; } = true;
    }
}
