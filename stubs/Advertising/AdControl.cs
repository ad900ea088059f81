// Stand-in for the Microsoft Advertising SDK for Windows Phone (an ad network): an AdControl
// that, once on screen, shows an ad when it has an application id and an ad unit id.
using System;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public AdControl()
        {
            Loaded += (s, e) =>
            {
                if (string.IsNullOrEmpty(ApplicationId) || string.IsNullOrEmpty(AdUnitId))
                {
                    ErrorOccurred?.Invoke(this, new AdErrorEventArgs { Error = new InvalidOperationException("ApplicationId and AdUnitId are needed") });
                }
                else
                {
                    AdRefreshed?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }

        public event EventHandler AdRefreshed;
        public event EventHandler<AdErrorEventArgs> ErrorOccurred;
    }
}
