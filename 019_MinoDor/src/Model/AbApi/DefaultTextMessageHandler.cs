/*
 * Shows a text sent with an API event in an information message box. Prepare reads message and
 * title from the payload, and Validate requires both to be non-blank. ExecuteInternal logs the
 * text and shows the box on the GUI thread.
 */
using AbApi.Models;
using AlbeLix.Helper;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace MinoDor.Model.AbApi
{
    public class DefaultTextMessageHandler : AbApiEventHandler
    {
        private string _message;
        private string _title;

        public override void Prepare()
        {
            var data = Data.Data;

            _message = (string)data["message"];
            _title = (string)data["title"];
        }

        public override bool Validate()
        {
            return !string.IsNullOrWhiteSpace(_message) && !string.IsNullOrWhiteSpace(_title);
        }

        public override void ExecuteInternal()
        {
            Logger?.Debug(_message);

            ViewHelper.ExecuteOnGuiThread(() =>
            {
                // Skips the box when there is no WPF Application instance.
                if (Application.Current == null)
                    return;

                MessageBox.Show(_message, _title, MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }
    }
}
