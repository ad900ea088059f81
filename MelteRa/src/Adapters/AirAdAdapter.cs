/*
 * Serves a third-party ad view held in a static field, so every adapter instance shares one view.
 * GetAdView creates the view on first use and configures it for transparency, GPS, debug mode and
 * automatic refresh. It then sets the app code again on every call. The library's static events
 * are subscribed once per process, and each event is forwarded to a base-class hook: load
 * completed to AdSuccess, receive error to AdFailure, click to AdClick, and content load and
 * unload to the fullscreen hooks. SetManualRefreshAdVisible hides the view, and the next completed
 * load shows it again.
 */
using System;
using System.Windows;
using Mt.airAD.WindowsPhone.Models;
using Mt.airAD.WindowsPhone.Views;

namespace MelteRa.Adapters
{
    internal class AirAdAdapter : BaseAdapter
    {
        /// <summary>
        /// Static, so the library events are bound once, to whichever adapter instance first builds
        /// the view, and are not bound again for later instances.
        /// </summary>
        private static Boolean hasInitHandler = false;

        private static AirADView mAirADView = null;

        /// <summary>
        /// If creation fails, mAirADView stays null, setting AppCode throws and the method returns
        /// null; the next call tries to create the view again.
        /// </summary>
        internal override System.Windows.UIElement GetAdView()
        {
            try
            {
                if (mAirADView == null)
                {
                    mAirADView = GetAirAdView();
                }
                // In debug mode a fixed app code replaces the server-supplied applicationId.
                if (IsDebugMode)
                {
                    mAirADView.AppCode = "123456789";
                }
                else
                {
                    mAirADView.AppCode = applicationId;
                }
                return mAirADView;
            }
            catch
            {
                return null;
            }
        }

        internal override void SetManualRefreshAdVisible()
        {
            try
            {
                // If the view was never created, the null access is swallowed and nothing happens.
                mAirADView.Visibility = Visibility.Collapsed;
            }
            catch { }
        }

        internal override void NewAd()
        {
            if (mAirADView != null)
            {
                try
                {
                    mAirADView.NewAD();
                }
                catch { }
            }
        }

        private AirADView GetAirAdView()
        {
            try
            {
                AirADView airADView = new AirADView();
                // Sets the base class's AdView field on first creation only, because later
                // GetAdView calls reuse the static view.
                AdView = airADView;
                //设置背景透明
                airADView.BackgroundMode = AirADViewBGState.Transparent;

                //设置GPS是否开启
                try
                {
                    // GPS is turned off only when the device reports the emulator name. If reading
                    // device info throws, the view's own GPS default stays.
                    if ("XDeviceEmulator".Equals(CommonUtil.mDeviceInfo.DeviceName))
                    {
                        airADView.EnabledGPS = false;
                    }
                    else
                    {
                        airADView.EnabledGPS = true;
                    }
                }
                catch
                {
                }

                //按服务器设置开启Debug模式
                airADView.EnabledDebug = IsDebugMode;
                //设置广告刷新模式为自动刷新
                airADView.AirADRefreshMode = RefreshMode.Auto;
               
                // Subscribes only after the view is fully configured; a failure anywhere above
                // returns null before any handler is added.
                AddHandler();
                return airADView;
            }
            catch
            {
                return null;
            }
        }

        private void AddHandler()
        {
            if (!hasInitHandler)
            {
                //获取广告事件
                Mt.airAD.WindowsPhone.AirADEventHandlers.AirADContentLoaded += this.AirADEventHandlers_AirADContentLoaded;
                Mt.airAD.WindowsPhone.AirADEventHandlers.AirADContentUnloaded += this.AirADEventHandlers_AirADContentUnloaded;
                Mt.airAD.WindowsPhone.AirADEventHandlers.AirADClicked += this.AirADEventHandlers_AirADClicked;
                Mt.airAD.WindowsPhone.AirADEventHandlers.AirADReceived += this.AirADEventHandlers_AirADReceived;
                Mt.airAD.WindowsPhone.AirADEventHandlers.AirADReceivedError += this.AirADEventHandlers_AirADReceivedError;
                Mt.airAD.WindowsPhone.AirADEventHandlers.AirADLoadCompleted += this.AirADEventHandlers_AirADLoadCompleted;

                hasInitHandler = true;
            }
        }

        private void AirADEventHandlers_AirADContentLoaded(object sender, EventArgs e)
        {
            AdFullscreenOpend();
        }

        private void AirADEventHandlers_AirADContentUnloaded(object sender, EventArgs e)
        {
            AdFullscreenClosed();
        }

        private void AirADEventHandlers_AirADLoadCompleted(object sender, EventArgs e)
        {
            try
            {
                // Restores visibility after SetManualRefreshAdVisible collapsed the view; success
                // is reported even if this step fails.
                mAirADView.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
            }
            AdSuccess();
        }

        private void AirADEventHandlers_AirADClicked(object sender, EventArgs e)
        {
            AdClick();
        }

        /// <summary>
        /// Receipt alone reports nothing; success is reported from the load-completed handler
        /// instead.
        /// </summary>
        private void AirADEventHandlers_AirADReceived(object sender, EventArgs e)
        {
        }

        private void AirADEventHandlers_AirADReceivedError(object sender, Mt.airAD.WindowsPhone.ReceivedErrorEventArgs e)
        {
            AdFailure();
        }
    }
}
