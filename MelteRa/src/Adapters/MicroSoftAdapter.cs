/*
 * Builds a new advertising AdControl on every GetAdView call, configured from the adapter's
 * applicationId and adUnitId. Each refresh reports AdSuccess, each error reports AdFailure, and
 * click tracking is delegated to the base class's AdviewClickListener.
 */
using System;
using System.Windows;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Advertising;

namespace MelteRa.Adapters
{
    internal class MicroSoftAdapter : BaseAdapter
    {
        internal override UIElement GetAdView()
        {
            AdControl view = new AdControl();
            AdView = view;
            view.ApplicationId = applicationId;
            view.AdUnitId = adUnitId;
            view.AdRefreshed += new EventHandler(adView_AdRefreshed);
            view.ErrorOccurred += new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(adView_ErrorOccurred);

            AdviewClickListener(view);

            return view;
        }

        void adView_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            AdFailure();
        }

        void adView_AdRefreshed(object sender, EventArgs e)
        {
            AdSuccess();
        }
    }
}
