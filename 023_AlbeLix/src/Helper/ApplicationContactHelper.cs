using System;
using System.Windows;
using AlbeLix.Models;

namespace AlbeLix.Helper
{
    public static class ApplicationContactHelper
    {
        public enum Dialog
        {
            ContactForm
        }

        /// <summary>
        /// The localized contact url (resource "LocalizedInformation.ContactUrl") with the app, its
        /// version and the user's e-mail as query; null while the resource is missing.
        /// </summary>
        public static string GetContactUrl(Dialog dialog, AppInformation appInformation, string email)
        {
            var url = Application.Current?.TryFindResource("LocalizedInformation.ContactUrl") as string;
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            return url + (url.Contains("?") ? "&" : "?")
                       + "dialog=" + dialog
                       + "&appid=" + appInformation?.AppId
                       + "&version=" + Uri.EscapeDataString(appInformation?.VersionString ?? "")
                       + "&email=" + Uri.EscapeDataString(email ?? "");
        }
    }
}
