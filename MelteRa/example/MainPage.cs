/*
 * Builds the page's content each time it is navigated to: it reads unit and keys from the
 * navigation query string, creates a banner named Banner from them, attaches a console printer to
 * six of its events, and puts the banner as the only child of a new Grid that becomes the page's
 * content.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace MelteRa.Example
{
    /// <summary>
    /// One banner, for the unit and the keys given in the query string (?unit=...&amp;keys=a,b),
    /// printing each of its events.
    /// </summary>
    public class MainPage : PhoneApplicationPage
    {
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            string unit, keys;
            NavigationContext.QueryString.TryGetValue("unit", out unit);
            NavigationContext.QueryString.TryGetValue("keys", out keys);

            // A missing unit parameter leaves unit null, so the banner is given an empty string
            // instead.
            var banner = new JaltaVelView(unit ?? string.Empty) { Name = "Banner" };
            // Example: keys=a,,b gives [a, b]; with no keys parameter the list is empty, never
            // null.
            banner.CustomerKeys = (keys ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            banner.JaltaVelSuccess += (s, a) => Print("JaltaVelSuccess", a);
            banner.JaltaVelFailure += (s, a) => Print("JaltaVelFailure", a);
            banner.JaltaVelClick += (s, a) => Print("JaltaVelClick", a);
            banner.JaltaVelFullscreenOpend += (s, a) => Print("JaltaVelFullscreenOpend", a);
            banner.JaltaVelFullscreenClosed += (s, a) => Print("JaltaVelFullscreenClosed", a);
            banner.JaltaVelClosed += (s, a) => Console.WriteLine("[event] JaltaVelClosed");

            var root = new Grid();
            root.Children.Add(banner);
            Content = root;
        }

        private static void Print(string name, DescriptionEventArgs e)
        {
            Console.WriteLine("[event] " + name + ": " + e.AdType + ", " + e.Description);
        }
    }
}
