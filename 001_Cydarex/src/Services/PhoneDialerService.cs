/*
 * Opens the device phone dialer with the given number through Xamarin.Essentials. Any exception
 * from that call is logged via the injected error logger and swallowed, so callers never see a
 * failure.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cydarex.Services
{
    public class PhoneDialerService : IPhoneDialerService
    {
        private readonly IErrorLogger _errorLogger;

        public PhoneDialerService(IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;
        }

        public void OpenDialer(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (Exception e)
            {
                _errorLogger.Log(e);
            }
        }
    }

}
