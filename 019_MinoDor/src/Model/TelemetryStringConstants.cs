/*
 * Holds string constants for telemetry. One event category is followed by pairs of action names,
 * where each screen kind has a "shown" and a "clicked" value built as lowercase words joined by
 * underscores.
 */
namespace MinoDor.Model
{
    public static class TelemetryStringConstants
    {
        /// <summary>
        /// The category string groups the limitation-screen actions declared below.
        /// </summary>
        public const string TipTrialScreenEventCategory = "limitation_screens";

        public const string TipTrialFunctionLimitationShown = "tiptrial_functionlimitation_shown";
        public const string TipTrialFunctionLimitationClicked = "tiptrial_functionlimitation_clicked";

        public const string TrialRunningShown = "trial_running_shown";
        public const string TrialRunningClicked = "trial_running_clicked";

        public const string TrialOverFirstTimeShown = "trial_over_firsttime_shown";
        public const string TrialOverFirstTimeClicked = "trial_over_firsttime_clicked";

        public const string TrialOverShown = "trial_over_shown";
        public const string TrialOverClicked = "trial_over_clicked";

        public const string TipShown = "tip_shown";
        public const string TipClicked = "tip_clicked";
    }
}
