/*
 * Drives JaltaVelView banners through whole ad sessions against a local AdServer that answers
 * every web request as the proxy. Each test is judged by two signals: the banner's events and
 * Device.Opened calls, both turned into strings on one blocking queue, and the request lines the
 * server logs. Show puts a view on screen through the UI dispatcher, Expect waits for one string
 * on the queue, and Requests polls the server log until a line count matches. The constructor
 * starts the server before pointing the proxy at its port, and Dispose unhooks the static handler
 * and stops timers and server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MelteRa;
using Microsoft.Phone.Controls;
using Mt.airAD.WindowsPhone.Views;
using PhoneStandIn;
using SmartMad.Ads.WindowsPhone7.WPF;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the banner does, as an app shows it, against the ad-server stand-in as the HTTP proxy.
    /// </summary>
    public class AdTests : PhoneTest
    {
        /// <summary>
        /// Each test gets its own server, which reads its ad units from units.json next to the test
        /// binaries.
        /// </summary>
        private readonly AdServer server = new AdServer(Path.Combine(AppContext.BaseDirectory, "units.json"));
        /// <summary>
        /// Handlers run on the UI dispatcher or inside Device while the test thread reads, so a
        /// thread-safe blocking queue carries the events across.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// Kept so that Dispose can stop the timer of every banner shown, including views no longer
        /// on screen.
        /// </summary>
        private readonly List<JaltaVelView> views = new List<JaltaVelView>();
        private Application app;

        public AdTests()
        {
            // Port 0 is asked for, and the port actually bound is read from Port on the next line.
            server.StartAsync(0).Wait();
            // The process-wide default proxy sends every WebRequest the banner makes, whatever its
            // host, to this server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            Device.Opened += Opened;
            Dispatcher.UI.Invoke(() => app = new Application());
        }

        public override void Dispose()
        {
            // Device.Opened is static, so the handler must be removed, or a later test's openings
            // would be added to this test's queue.
            Device.Opened -= Opened;
            Dispatcher.UI.Invoke(() => app.RootVisual = null);
            views.ForEach(v => v.StopTimer());
            server.StopAsync().Wait();
            base.Dispose();
        }

        private void Opened(string what, string target)
        {
            // Openings are recorded as "what target", such as "marketplace" plus an app id or "web
            // browser" plus a URL, as the link test expects.
            events.Add(what + " " + target);
        }

        private JaltaVelView Show(string unit, params string[] keys)
        {
            JaltaVelView view = null;
            Dispatcher.UI.Invoke(() =>
            {
                // CustomerKeys come from the params array, so Show("demo", "news", "sport") makes
                // the server log keys=news,sport.
                view = new JaltaVelView(unit) { CustomerKeys = keys.ToList() };
                view.JaltaVelSuccess += (s, e) => events.Add("success " + e.AdType);
                view.JaltaVelFailure += (s, e) => events.Add("failure " + e.AdType);
                view.JaltaVelClick += (s, e) => events.Add("click " + e.AdType);
                view.JaltaVelFullscreenOpend += (s, e) => events.Add("opened " + e.AdType);
                view.JaltaVelFullscreenClosed += (s, e) => events.Add("closed " + e.AdType);
                view.JaltaVelClosed += (s, e) => events.Add("close button");
                // Setting RootVisual is what puts the banner on screen and so starts its ad
                // loading.
                app.RootVisual = view;
            });
            views.Add(view);
            return view;
        }

        private void Expect(string expected, int seconds = 10)
        {
            string next;
            // Each non-matching event is dropped and the wait starts again, so the timeout bounds
            // the gap between events rather than the total wait. An event consumed here cannot be
            // expected again later.
            while (events.TryTake(out next, TimeSpan.FromSeconds(seconds)))
            {
                if (next == expected)
                {
                    return;
                }
            }
            // The server's request log is added to the failure message to show what the banner
            // actually asked for.
            Assert.Fail("no " + expected + "; server: " + string.Join("\n", server.Lines));
        }

        /// <summary>
        /// Waits a while for the server to have had that many requests of this start.
        /// </summary>
        private void Requests(int expected, string start)
        {
            var count = 0;
            // Polls up to 50 times, 100 ms apart, for about 5 s in all, and stops early once the
            // count matches. The assert then checks the last count, so too many lines fail as well
            // as too few.
            for (var i = 0; i < 50 && (count = server.Lines.Count(l => l.StartsWith(start))) != expected; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(expected, count);
        }

        private UIElement Ad(JaltaVelView view)
        {
            UIElement ad = null;
            // Single fails the test if the container holds no ad or more than one.
            Dispatcher.UI.Invoke(() => ad = view.X_AdsContainer.Children.Single());
            return ad;
        }

        [Fact]
        public void HtmlAdIsShownReportedAndStyled()
        {
            var view = Show("demo", "news", "sport");

            Expect("success Html");

            // Each getad line carries the unit, the keys and the answer. Two such lines and one
            // impression of ad 0 are expected.
            Requests(2, "getad unit=demo keys=news,sport -> ad demo-0 html");
            Requests(1, "imp unit=demo ad=0");
            var browser = (WebBrowser)Ad(view);
            Assert.Equal(Visibility.Visible, browser.Visibility);
            // The width, ad height and close-button margin follow the style sent with this ad
            // rather than the 480 by 80 fallback.
            Assert.Equal(320, view.LayoutRoot.Width);
            Assert.Equal(50, view.X_AdsContainer.Height);
            Assert.True(view.X_CloseBtnPop.IsOpen);
            Assert.Equal(new Thickness(0, -12, 10, 0), view.X_CloseBtnPop.Margin);
        }

        [Fact]
        public void NetworkAdsAreShownThroughTheirSdksWithTheServersKeys()
        {
            var smartMad = Show("smartmad");
            Expect("success SmartAd");
            // The id set on each network's control must be the one the server sent for that unit.
            Assert.Equal("sm-position-1", ((AdView)Ad(smartMad)).AdPositionID);

            var airAd = Show("airad");
            Expect("success AirAd");
            Assert.Equal("air-app-1", ((AirADView)Ad(airAd)).AppCode);
        }

        [Fact]
        public void EmptyUnitIdFailsWithoutARequest()
        {
            Show("");

            Expect("failure None");
            // An empty unit id fails with AdType None, and no getad line may reach the server.
            Requests(0, "getad");
        }

        [Fact]
        public void NoAdFailsAndAsksAgainAfterTheRetryTime()
        {
            Show("empty");

            Expect("failure None");
            Requests(1, "getad unit=empty");
            // The second failure must arrive within 8 s, the retry wait after an empty answer.
            Expect("failure None", 8);
            Requests(2, "getad unit=empty");
        }

        [Fact]
        public void FailingAdFollowsItsFailUrlToTheNextAd()
        {
            Show("failover");

            // The first ad fails, its fail url is requested, and the Html ad returned from it
            // succeeds without waiting for a retry.
            Expect("failure SmartAd");
            Expect("success Html");
            Requests(2, "getad unit=failover (fail url) -> ad failover-1 html");

            // Without a fail url, the same failure repeats only after the retry wait.
            Show("nofallback");
            Expect("failure SmartAd");
            Expect("failure SmartAd", 8);
            Requests(2, "getad unit=nofallback");
        }

        [Fact]
        public void TenFailuresInARowPauseTheBanner()
        {
            Show("broken");

            // The ten failures are awaited in turn. After a further 1.5 s the log must still show
            // exactly 10 requests, so no eleventh request was made.
            for (var i = 0; i < 10; i++)
            {
                Expect("failure SmartAd");
            }
            Thread.Sleep(1500);
            Requests(10, "getad unit=broken");
        }

        [Fact]
        public void RefreshReplacesTheAdOnceTheNewOneSucceeds()
        {
            var view = Show("refresh");
            Expect("success SmartAd");

            // The refresh brings an Html ad within 8 s, and the browser replaces the SmartAd only
            // once that ad has succeeded.
            Expect("success Html", 8);

            Assert.IsType<WebBrowser>(Ad(view));
        }

        [Fact]
        public void HiddenBannerPausesItsRefreshUntilShownAgain()
        {
            var view = Show("refresh");
            Expect("success SmartAd");

            // No second request may be made while the banner is off the visual tree, and putting
            // it back brings the next ad.
            Dispatcher.UI.Invoke(() => app.RootVisual = null);
            Thread.Sleep(6000);
            Requests(1, "getad unit=refresh");

            Dispatcher.UI.Invoke(() => app.RootVisual = view);
            Expect("success Html", 8);
        }

        [Fact]
        public void LinksAreClicksThatOpenTheStoreOrTheBrowser()
        {
            var view = Show("demo");
            Expect("success Html");

            // Following the first link counts as a click logged by the server and opens the
            // marketplace for the app id in the link.
            Dispatcher.UI.Invoke(() => ((WebBrowser)Ad(view)).FollowLink(0));
            Expect("click Html");
            Expect("marketplace 6a1b2c3d-4e5f-4a0b-9c8d-7e6f5a4b3c2d");
            Requests(1, "click unit=demo ad=0");

            view = Show("failover");
            Expect("success Html");
            Dispatcher.UI.Invoke(() => ((WebBrowser)Ad(view)).FollowLink(0));
            // The failover unit's Html ad links to a web page, which opens in the web browser
            // instead.
            Expect("web browser http://example.org/fallback");
        }

        [Fact]
        public void FullscreenOpensOnATapAndClosingAsksForANewAd()
        {
            var view = Show("smartmad");
            Expect("success SmartAd");

            // Tapping AdView raises its fullscreen event with true and registers a Back handler.
            // Device.Back then raises it with false, which the banner reports as closed.
            Dispatcher.UI.Invoke(() => Ad(view).Tap());
            Expect("click SmartAd");
            Expect("opened SmartAd");
            Dispatcher.UI.Invoke(() => Device.Back());
            Expect("closed SmartAd");

            // Closing the fullscreen ad leads to a fresh ad request, so two getad lines are
            // expected.
            Expect("success SmartAd");
            Requests(2, "getad unit=smartmad");
        }

        [Fact]
        public void CloseButtonRemovesTheAdAndStopsRefreshing()
        {
            var view = Show("refresh");
            Expect("success SmartAd");
            // This unit's close button is expected at a different margin from the demo unit's.
            Assert.Equal(new Thickness(0, -22, 0, 0), view.X_CloseBtnPop.Margin);

            // After the close button no ad remains, and 6 s later only the first request has still
            // been made.
            Dispatcher.UI.Invoke(() => view.X_CloseBtn.Tap());

            Expect("close button");
            Assert.Empty(view.X_AdsContainer.Children);
            Thread.Sleep(6000);
            Requests(1, "getad unit=refresh");
        }

        [Fact]
        public void UsageIsReportedOncePerSessionDayAndInstall()
        {
            var view = Show("demo");
            Expect("success Html");
            Dispatcher.UI.Invoke(() => ((WebBrowser)Ad(view)).FollowLink(0));
            Expect("click Html");
            // The session id is taken as the sixth space-separated word of the "app open" line.
            var sid = server.Lines.Single(l => l.StartsWith("app open")).Split(' ')[5];

            // After a second banner for the same unit, the log must hold one end line with the
            // first session's id, one impression and one click, plus one day line and one app
            // line.
            Show("demo");
            Expect("success SmartAd");

            Requests(1, "app end unit=demo sid=" + sid + " imps=1 clicks=1");
            Requests(1, "day unit=demo");
            Requests(1, "app unit=demo");
        }

        [Fact]
        public void LastGoodAdIsShownWhenTheServerIsDown()
        {
            // Static fields keep their values across tests in one process, so this private counter
            // in MelteRa.StorageUtil is set to 0 through reflection before the banner runs.
            typeof(JaltaVelView).Assembly.GetType("MelteRa.StorageUtil").GetField("AdSettingsUpdateNumCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0);
            Show("smartmad");
            Expect("success SmartAd");
            // With the server stopped, a banner for another unit must still show the SmartAd kept
            // from the earlier success, with its position id.
            server.StopAsync().Wait();

            var view = Show("airad");

            Expect("success SmartAd");
            Assert.Equal("sm-position-1", ((AdView)Ad(view)).AdPositionID);
        }
    }
}
