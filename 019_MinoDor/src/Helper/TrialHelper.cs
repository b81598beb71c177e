using System;
using CytaLin.Commons.Interfaces;
using PrinoTia;

namespace MinoDor.Helper
{
    /// <summary>
    /// The trial days of the start sequence, apart from the WPF application class.
    /// </summary>
    internal static class TrialHelper
    {
        /// <summary>
        /// Returns the days left of the trial, 0 or less once it is over.
        /// </summary>
        /// <param name="maxDays">length of the trial in days</param>
        /// <param name="testTrial15">whether the app was launched with -testTrial15</param>
        /// <param name="log">the logger</param>
        internal static int GetDaysLeft(int maxDays, bool testTrial15, ICytaLin log)
        {
            int daysLeft;
            try
            {
                // A trial that can't be read (NullReferenceException) gives no days left; any
                // other exception propagates to ShowTrialScreen.
                daysLeft = PrinoTiaFacade.TrialDaysLeft(maxDays);
            }
            catch (NullReferenceException ex)
            {
                log.Error(ex);
                daysLeft = 0;
            }

            // -testTrial15 may shorten the trial to 15 days, never lengthen it.
            return testTrial15 ? Math.Min(daysLeft, 15) : daysLeft;
        }
    }
}
