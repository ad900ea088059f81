// Stand-in for the SmartMad ad SDK for Windows Phone 7 (an ad network): an AdView that, once on
// screen, receives an ad when it has an application id and a position id, opens its fullscreen
// ad on a tap and closes it on the phone's Back key.
using System.Windows.Controls;
using PhoneStandIn;

namespace SmartMad.Ads.WindowsPhone7.WPF
{
    public enum AdViewEventCode
    {
        ReceivedAd,
        FailedToReceiveAd
    }

    public class AdViewEventArgs : System.EventArgs
    {
        public AdViewEventCode code;
    }

    public class AdViewFullscreenEventArgs : System.EventArgs
    {
        public bool fullscreen;
    }

    public class AdView : Control
    {
        private static string applicationId;

        public delegate void AdViewEventChanged(object sender, AdViewEventArgs args);
        public delegate void AdViewFullscreenEventChanged(object sender, AdViewFullscreenEventArgs args);

        public event AdViewEventChanged AdViewEvent;
        public event AdViewFullscreenEventChanged AdViewFullscreenEvent;

        public AdView()
        {
            Loaded += (s, e) => AdViewEvent?.Invoke(this, new AdViewEventArgs
            {
                code = string.IsNullOrEmpty(applicationId) || string.IsNullOrEmpty(AdPositionID) ? AdViewEventCode.FailedToReceiveAd : AdViewEventCode.ReceivedAd
            });
        }

        public string AdPositionID { get; set; }
        public bool IsDebugMode { get; set; }
        public int AdInterval { get; set; }

        public static void SetApplicationID(string id)
        {
            applicationId = id;
        }

        public override void Tap()
        {
            base.Tap();
            AdViewFullscreenEvent?.Invoke(this, new AdViewFullscreenEventArgs { fullscreen = true });
            Device.OnBack(() => AdViewFullscreenEvent?.Invoke(this, new AdViewFullscreenEventArgs { fullscreen = false }));
        }
    }
}
