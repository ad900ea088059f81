// Stand-in for the airAD SDK for Windows Phone (an ad network): NewAD receives an ad, which
// loads when an AppCode is set; a tap opens its content and the phone's Back key closes it.
using System;
using System.Windows.Controls;
using Mt.airAD.WindowsPhone.Models;
using PhoneStandIn;

namespace Mt.airAD.WindowsPhone
{
    public class ReceivedErrorEventArgs : EventArgs
    {
        public string Message { get; internal set; }
    }

    public static class AirADEventHandlers
    {
        public static event EventHandler AirADContentLoaded;
        public static event EventHandler AirADContentUnloaded;
        public static event EventHandler AirADClicked;
        public static event EventHandler AirADReceived;
        public static event EventHandler<ReceivedErrorEventArgs> AirADReceivedError;
        public static event EventHandler AirADLoadCompleted;

        internal static void Receive(object view, string appCode)
        {
            AirADReceived?.Invoke(view, EventArgs.Empty);
            if (string.IsNullOrEmpty(appCode))
            {
                AirADReceivedError?.Invoke(view, new ReceivedErrorEventArgs { Message = "no AppCode" });
            }
            else
            {
                AirADLoadCompleted?.Invoke(view, EventArgs.Empty);
            }
        }

        internal static void Click(object view)
        {
            AirADClicked?.Invoke(view, EventArgs.Empty);
            AirADContentLoaded?.Invoke(view, EventArgs.Empty);
            Device.OnBack(() => AirADContentUnloaded?.Invoke(view, EventArgs.Empty));
        }
    }
}

namespace Mt.airAD.WindowsPhone.Models
{
    public enum AirADViewBGState
    {
        Default,
        Transparent
    }

    public enum RefreshMode
    {
        Auto,
        Manual
    }
}

namespace Mt.airAD.WindowsPhone.Views
{
    public class AirADView : Control
    {
        public string AppCode { get; set; }
        public AirADViewBGState BackgroundMode { get; set; }
        public bool EnabledGPS { get; set; }
        public bool EnabledDebug { get; set; }
        public RefreshMode AirADRefreshMode { get; set; }

        public void NewAD()
        {
            AirADEventHandlers.Receive(this, AppCode);
        }

        public override void Tap()
        {
            base.Tap();
            AirADEventHandlers.Click(this);
        }
    }
}
