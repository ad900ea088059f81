/*
 * Shows an HTML ad in a WebBrowser and turns taps on it into click handling. DisplayAd builds the
 * hidden browser through GetAdView, loads the ad markup and adds it to the container; a script
 * notification from the page makes it visible and reports success. Before that notification,
 * navigations proceed as loading. After it, every navigation is cancelled and sent to the store,
 * an in-app browser or the system browser.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;

namespace MelteRa.Adapters
{
    class HtmlAdAdapter : BaseAdapter
    {
        bool mIsGetAdFromServer = false;
        WebBrowser mWebBrowser;
        bool isInAppBrowser;
        internal override UIElement GetAdView()
        {
            // Set before Navigate so the loading navigations are not handled as clicks;
            // ScriptNotify clears it.
            mIsGetAdFromServer = true;
            mWebBrowser = new WebBrowser();
            AdView = mWebBrowser;
            mWebBrowser.Visibility = Visibility.Collapsed;
            mWebBrowser.IsScriptEnabled = true;
            mWebBrowser.Navigating+=new EventHandler<NavigatingEventArgs>(X_WebBrowser_Navigating);
            mWebBrowser.NavigationFailed += new NavigationFailedEventHandler(X_WebBrowser_NavigationFailed);
            mWebBrowser.ScriptNotify += new EventHandler<NotifyEventArgs>(X_WebBrowser_ScriptNotify);
            mWebBrowser.MouseLeftButtonDown += new MouseButtonEventHandler(adView_MouseLeftButtonDown);
            mWebBrowser.Navigate(new Uri(CommonUtil.CurrentAdUrl, UriKind.Absolute));
            CommonUtil.SetContainerStyle(mWebBrowser, AdSettings.Width, AdSettings.Height);
            return mWebBrowser;
        }

        void adView_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            mWebBrowser.InvokeScript("");
        }

        /// <summary>
        /// Last press on the browser, kept so Navigating can compute the in-app browser position.
        /// </summary>
        MouseButtonEventArgs mClickE;
        void adView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mClickE = e;
        }

        internal void DisplayAd(Grid container, string adResponse)
        {
            // GetAdView first points the browser at CommonUtil.CurrentAdUrl, and the response
            // markup then replaces that page; adResponse must not be null, as its Length is read.
            GetAdView();//初始化ad

            // An empty response adds nothing to the container and is reported as a failure.
            if (adResponse.Length > 0)
            {
                try
                {
                    mWebBrowser.NavigateToString(adResponse);
                    container.Children.Add(mWebBrowser);
                }
                catch (InvalidOperationException)
                {
                    AdFailure();
                }
            }
            else
            {
                AdFailure();
            }
        }

        void X_WebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            var adbrowser = sender as WebBrowser;
            adbrowser.Visibility = Visibility.Visible;
            mIsGetAdFromServer = false;
            AdSuccess();
        }

        void X_WebBrowser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            AdFailure();
        }

        void X_WebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            if (!mIsGetAdFromServer)
            {
                try
                {
                    AdClick();
                    string url = string.Empty;
                    try
                    {
                        // AbsoluteUri throws for a relative Uri; url then stays empty, the store
                        // check fails and the Uri goes to the browser branches.
                        url = e.Uri.AbsoluteUri;
                    }
                    catch (Exception)
                    {
                    }

                    if (IsGotoMarketPlace(url))
                    {
                        string marketId = GetMarketId(url);
                        OpenMarketDetail(marketId);
                    }
                    else if (isInAppBrowser)
                    {
                        var position = mClickE.GetPosition(mParent);
                        var RelPos = mClickE.GetPosition(Application.Current.RootVisual);
                        // position is the press relative to the parent and RelPos relative to the
                        // root, so their difference is the parent's origin on screen: a press at
                        // (120, 500) on a parent placed at (0, 450) gives position (120, 50) and x
                        // = 0, y = 450.
                        double x = RelPos.X - position.X;
                        double y = RelPos.Y - position.Y;
                        mParent.OpenInAppExplorer(e.Uri, x, y);
                    }
                    else
                    {
                        new WebBrowserTask
                        {
                            Uri = e.Uri,
                        }.Show();
                    }
                }
                catch { }
                // Cancelled even when routing threw, so the ad page itself never navigates away
                // from the ad content.
                e.Cancel = true;
            }
        }

        private bool IsGotoMarketPlace(string url)
        {
            // The last test alone decides the result: any URL containing the store domain anywhere
            // counts.
            return url.StartsWith("http://www.windowsphone.com") || url.Contains("www.windowsphone.com") || url.Contains("windowsphone.com");
        }

        private string GetMarketId(string url)
        {
            var idStr = string.Empty;
            try
            {
                string match = "apps/";
                int index = url.IndexOf(match);
                if (index == -1)
                {
                    match = "appid=";
                    index = url.IndexOf(match);
                }
                try
                {
                    // Takes 36 characters after the marker, e.g. "apps/" found at index 40 gives a
                    // start of 45. If fewer than 36 characters remain, Substring throws and an
                    // empty id is returned.
                    idStr = url.Substring(index + match.Length, 36);
                }
                catch { }
            }
            catch { }
            return idStr;
        }

        private void OpenMarketDetail(string id)
        {
            // An empty id, as returned when extraction failed, opens nothing.
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            try
            {
                new MarketplaceDetailTask
                {
                    ContentType = MarketplaceContentType.Applications,
                    ContentIdentifier = id
                }.Show();
            }
            catch (Exception)
            {
            }
        } 
    }
}
