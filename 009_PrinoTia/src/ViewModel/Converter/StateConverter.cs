/*
 * Picks the name of the registration view to show from the state flags of a RegistrationViewModel.
 * ConvertBack is not supported, so the binding only works one way.
 */
using System;
using System.Windows.Data;
using AlbeLix.Helper;

namespace PrinoTia.ViewModel.Converter
{
    public class StateConverter : IValueConverter
    {
        private const string SuccessView = "SuccessView";
        private const string NoInternetView = "NoInternetView";
        private const string OnlineLitRegView = "OnlineLitRegView";
        private const string OfflineLitRegView = "OfflineLitRegView";
        private const string WaitingForActivation = "WaitingForActivation";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (DebugHelper.IsDesignTime())
            {
                return OnlineLitRegView;
            }

            // A non-null value of another type fails at this cast with InvalidCastException, so
            // only null reaches the ArgumentException below.
            var model = (RegistrationViewModel)value;
            if (model == null)
            {
                throw new ArgumentException($"{value} must ne a RegistrationViewModel!");
            }


            // The checks run in priority order. Success wins over everything, and offline mode is
            // chosen before NoInternet is looked at, so the offline view shows even without a
            // connection.
            if (model.Success)
            {
                return SuccessView;
            }

            if (!model.UseOnlineLiteReg)
            {
                return OfflineLitRegView;
            }

            if (model.NoInternet)
            {
                return NoInternetView;
            }

            if (model.IsWatingForActivation)
            {
                return WaitingForActivation;
            }

            return OnlineLitRegView;
        }



        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
