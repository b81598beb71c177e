// Stand-in for the maker's analytics library AbAnalytics (its server can't be had): Compose keeps
// the user data, TrackPromoTag only logs that the promo tag was not sent. Only the called members.
using System.Threading.Tasks;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using LordaNia.Interface;

namespace AbAnalytics
{
    public static class AbAnalyticsFacade
    {
        private static AppInformation _appInformation;
        private static ICytaLin _logger;

        public static void Compose(AppInformation appInformation, string email, string userId, ILanguage language, ICytaLin logger)
        {
            _appInformation = appInformation;
            _logger = logger;
        }

        public static Task TrackPromoTag()
        {
            _logger?.Info($"Analytics: promo tag '{_appInformation?.PromoTag}' not sent (no analytics server).");
            return Task.CompletedTask;
        }
    }
}
