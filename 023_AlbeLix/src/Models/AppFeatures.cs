namespace AlbeLix.Models
{
    /// <summary>
    /// Feature switches of an application, set by the application at startup.
    /// </summary>
    public class AppFeatures
    {
        public bool Expires { get; set; }
        public bool LiteRegistration { get; set; }
        public bool LanvenexRegistration { get; set; }
        public bool UseOptionalRegistration { get; set; }
        public bool TipScreen { get; set; }
        public bool Advertisements { get; set; }
    }
}
