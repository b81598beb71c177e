/*
 * Adds trial screen options: the support, update and no-limit features default to shown, and the
 * two feature keys start as null.
 */
using System.Windows;

namespace MinoDor.Model.TrialScreen
{
    public partial class TrialScreenParameter
    {
        public bool ShowSupportFeature { get; set; } = true;

        public string Feature4Key { get; set; }

        public string Feature5Key { get; set; }

        public bool ShowUpdateFeature { get; set; } = true;
        
        public bool ShowNoLimitFeature { get; set; } = true;
    }
}
