using System.Collections.Generic;
using System.Globalization;

namespace AlbeLix.Models
{
    /// <summary>
    /// Describes the running application; filled from the application's settings by
    /// <see cref="Factories.AppInformationFactory"/>.
    /// </summary>
    public class AppInformation
    {
        public string AppName { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string PromoTag { get; set; }
        public string Affiliate { get; set; }
        public double Version { get; set; }
        public int AppId { get; set; }
        public int Year { get; set; }
        public double Price { get; set; }
        public string BuildNumber { get; set; }
        public string BuildId { get; set; }
        public bool DebugMode { get; set; }
        public bool XamlDebugMode { get; set; }
        public Purpose Purpose { get; set; }
        public AppFeatures Features { get; set; } = new AppFeatures();
        public Dictionary<string, string> AdditionalParameters { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The version as shown to the user, for example 24.01.
        /// </summary>
        public string VersionString => Version.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
