using System.Configuration;
using AlbeLix.Helper;
using AlbeLix.Models;

namespace AlbeLix.Factories
{
    public static class AppInformationFactory
    {
        /// <summary>
        /// Creates the app information from the application's settings properties.
        /// </summary>
        public static AppInformation Create(SettingsPropertyCollection baseValues, AppInformation appInformation = null)
        {
            return ApplicationHelper.CreateAppInformation(baseValues, appInformation);
        }
    }
}
