/*
 * Holds static update-service settings and builds a per-company, per-app "Download" folder under
 * the machine-wide application data directory.
 */
using System;
using System.IO;
using AlbeLix.Models;
using EltaNo.Model;
using EltaNo.Model.Interfaces;
using EltaNo.Model.Models;
using EltaNo.Model.Remote;

namespace EltaNo
{
    public static class EltaNoFacade
    {
        public static string UpdateToken = "YOUR_UPDATE_TOKEN";
        public static string RemoteUpdateHost = "https://datahub.example/v1";

        public static string GetDownloadDirectory(AppInformation appInformation)
        {
            // For company X and app Y the result ends in X\Y\Download; the folder is only named
            // here, not created.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appInformation.CompanyName, appInformation.AppName, "Download");
        }
    }
}
