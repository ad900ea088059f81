/*
 * Wraps the SmartMad AdView: GetAdView configures it with the stored ids and debug flag, wires its
 * events and the base click listener, and returns it, or null if any step throws. Received and
 * failed ads map to AdSuccess and AdFailure.
 */
using System.Windows;
using SmartMad.Ads.WindowsPhone7.WPF;

namespace MelteRa.Adapters
{
    /// <summary>
    /// SmartMad
    /// </summary>
    class SmartMadAdapter:BaseAdapter
    {
        #region 基础方法
        /// <summary>
        /// 初始化广告
        /// </summary>
        internal override UIElement GetAdView()
        {
            try
            {
                // The application id is set on the AdView type, not the instance, before the view
                // is created.
                SmartMad.Ads.WindowsPhone7.WPF.AdView.SetApplicationID(applicationId);
                SmartMad.Ads.WindowsPhone7.WPF.AdView adview = new SmartMad.Ads.WindowsPhone7.WPF.AdView();
                AdView = adview;
                adview.AdPositionID = adUnitId;
                adview.IsDebugMode = IsDebugMode;
                adview.AdInterval = 100;
                adview.AdViewEvent += new SmartMad.Ads.WindowsPhone7.WPF.AdView.AdViewEventChanged(adView_AdViewEvent);
                adview.AdViewFullscreenEvent += new SmartMad.Ads.WindowsPhone7.WPF.AdView.AdViewFullscreenEventChanged(adView_AdViewFullscreenEvent);
                AdviewClickListener(adview);
                return adview;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 第三方广告点击监听
        /// </summary>
        void adView_AdViewFullscreenEvent(object sender, AdViewFullscreenEventArgs args)
        {
            // Fullscreen changes are reported only after the base mouse handlers have recorded a
            // click.
            if (IsClicked)
            {
                if (args.fullscreen)
                {
                    AdFullscreenOpend();
                }
                else
                {
                    AdFullscreenClosed();
                }
            }
        }

        /// <summary>
        /// 第三方广告事件监听
        /// </summary>
        void adView_AdViewEvent(object sender, AdViewEventArgs args)
        {
            // Event codes other than these two are ignored.
            if (args.code == AdViewEventCode.ReceivedAd)
            {
                AdSuccess();
            }
            else if (args.code == AdViewEventCode.FailedToReceiveAd)
            {
                AdFailure();
            }
        }
        #endregion
    }
}
