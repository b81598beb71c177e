/*
 * Outcome of an update check: whether one exists, its version, type and location.
 */
using System;

namespace EltaNo.Model.Models
{
    public class UpdateCheckResult
    {
        public bool IsUpdateAvailable { get; set; }
        public double UpdateVersion { get; set; }
        public Uri UpdateUri { get; set; }
        public UpdateType UpdateType { get; set; }
    }
}
