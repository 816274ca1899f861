// Stand-in for Xamarin.Essentials FeatureNotSupportedException and PermissionException (the app catches them).
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
