namespace AlbeLix.Interfaces
{
    /// <summary>
    /// User settings every application keeps.
    /// </summary>
    public interface ISettings
    {
        string Language { get; set; }
        double? MainWindowLeft { get; set; }
        double? MainWindowTop { get; set; }
        double? MainWindowWidth { get; set; }
        double? MainWindowHeight { get; set; }
        bool IsMainWindowMaximized { get; set; }
        bool IsExpired { get; set; }
        bool IsAutomaticUpdateEnabled { get; set; }
        /// <summary>
        /// Version of the application that saved the settings last.
        /// </summary>
        double Version { get; set; }

        void Save();
    }
}
