/*
 * Handles an update the user must fetch by hand. Prepare copies the app name, url and version from
 * the event payload, and Validate accepts the event only when the url is an absolute http or https
 * address. ExecuteInternal then passes the three values to UpdateMessageHelper for the manual
 * update notice.
 */
using AbApi.Models;
using MinoDor.Helper;
using Newtonsoft.Json.Linq;
using System;

namespace MinoDor.Model.AbApi
{
    public class DefaultDownloadUpdateManuallyHandler : AbApiEventHandler
    {
        private string _url;
        private string _version;
        private string _programName;

        public override void Prepare()
        {
            var data = Data.Data;

            _programName = Data.AppName;
            _url = (string)data["url"];
            _version = (string)data["version"];

            Logger?.Info($"Preparing manual update. Version: {_version}");
        }

        public override bool Validate()
        {
            var isValidUrl = Uri.TryCreate(_url, UriKind.Absolute, out var uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            return isValidUrl;
        }

        public override void ExecuteInternal()
        {
            UpdateMessageHelper.ShowManualUpdateAvailable(_programName, _url, _version, Logger);
        }
    }
}
