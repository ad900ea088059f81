// Stand-in for the phone itself, as a console program: it starts an app's Application class,
// opens its first page, prints the screen as text and takes touches as typed commands, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneStandIn;

/// <summary>
/// Drives a loaded app from the console on its Dispatcher.UI thread: Main creates the app's
/// Application subclass, launches the service and navigates to the start page, then hands each
/// typed line to Run. Elements are addressed by the index Show prints, by Name or by displayed
/// text, all drawn from Numbered, which lists the visible page elements and then the app bar's
/// buttons and menu items. MessageBox calls are answered by reading another line.
/// </summary>
internal static class Program
{
    private const string Help = "commands: show | tap NAME|NUMBER|TEXT | type NAME|NUMBER TEXT | pivot N | select LIST N | contact NAME VALUE | contact cancel | tiles | tile N | links | link N | back | wait SECONDS | quit";

    private static readonly bool echo = Console.IsInputRedirected;

    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: phone APP.dll [START-URI]   (START-URI: /MainPage.xaml, with a query string if the page takes one)");
            return 2;
        }
        var assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
        var start = args.Length > 1 ? args[1] : "/MainPage.xaml";
        MessageBox.Host = AskMessageBox;
        Dispatcher.UI.Invoke(() =>
        {
            Activator.CreateInstance(assembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t)));
            PhoneApplicationService.Current?.Launch();
            Frame.Navigate(new Uri(start, UriKind.Relative));
        });
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (echo)
            {
                Console.WriteLine("> " + line);
            }
            if (line.Trim() == "quit")
            {
                break;
            }
            if (line.StartsWith("wait "))
            {
                // The app goes on working on its UI thread meanwhile.
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line.Substring(5))));
                continue;
            }
            try
            {
                Dispatcher.UI.Invoke(() => Run(line.Trim()));
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.Message);
            }
        }
        Dispatcher.UI.Invoke(() =>
        {
            PhoneApplicationService.Current?.Close();
            Application.Current.RootVisual = null;
        });
        // The app's last reports are sent in the background; the phone gives them a moment.
        Thread.Sleep(1000);
        return 0;
    }

    private static PhoneApplicationFrame Frame
    {
        get { return (PhoneApplicationFrame)Application.Current.RootVisual; }
    }

    private static PhoneApplicationPage Page
    {
        get { return (PhoneApplicationPage)Frame.Content; }
    }

    private static void Run(string line)
    {
        var words = line.Split(' ', 2);
        var rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "":
                break;
            case "show":
                Show();
                break;
            case "tap":
                Tap(Resolve(rest));
                break;
            case "type":
                var parts = rest.Split(' ', 2);
                ((TextBox)Resolve(parts[0])).Type(parts.Length > 1 ? parts[1] : string.Empty);
                break;
            case "pivot":
                Visible(Page).OfType<Pivot>().First().SelectedIndex = int.Parse(rest);
                break;
            case "select":
                var list = rest.Split(' ');
                ((ListBox)Resolve(list[0])).SelectedIndex = int.Parse(list[1]);
                break;
            case "contact":
                var chooser = Device.PendingChooser ?? throw new InvalidOperationException("no chooser is waiting");
                if (rest == "cancel")
                {
                    chooser.Cancel();
                }
                else
                {
                    var split = rest.LastIndexOf(' ');
                    chooser.Answer(rest.Substring(0, split), rest.Substring(split + 1));
                }
                break;
            case "tiles":
                var n = 0;
                foreach (var tile in ShellTile.ActiveTiles)
                {
                    Console.WriteLine("{0}. \"{1}\" back: \"{2}\" image: {3} -> {4}", n++, tile.Data.Title, tile.Data.BackContent, ImageFile(tile.Data.BackgroundImage), tile.NavigationUri);
                }
                break;
            case "tile":
                var chosen = ShellTile.ActiveTiles.ElementAt(int.Parse(rest));
                // The service is closed and launched again before the tile's URI opens, as a fresh
                // start of the app.
                PhoneApplicationService.Current?.Close();
                PhoneApplicationService.Current?.Launch();
                Frame.Navigate(chosen.NavigationUri);
                break;
            case "links":
                var i = 0;
                foreach (var link in Visible(Page).OfType<WebBrowser>().SelectMany(b => b.Links))
                {
                    Console.WriteLine("{0}. {1}", i++, link);
                }
                break;
            case "link":
                var index = int.Parse(rest);
                // index is reduced by each browser's link count until it goes negative; adding
                // that count back gives the position within the chosen browser, e.g. browsers with
                // 3 and 2 links and index 4 give 1, then -1, so the second browser's link 1.
                var browser = Visible(Page).OfType<WebBrowser>().First(b => (index -= b.Links.Count) < 0);
                browser.FollowLink(index + browser.Links.Count);
                break;
            case "back":
                if (!Device.Back())
                {
                    Console.WriteLine("(nothing to close)");
                }
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }

    private static MessageBoxResult AskMessageBox(string text, string caption, MessageBoxButton button)
    {
        Console.WriteLine("[message] " + caption + ": " + text + (button == MessageBoxButton.OKCancel ? "  (OK / Cancel)" : "  (OK)"));
        var answer = Console.ReadLine() ?? "OK";
        if (echo)
        {
            Console.WriteLine("> " + answer);
        }
        // Only an answer starting with c, in either case, gives Cancel; any other line, or end of
        // input, gives OK.
        return button == MessageBoxButton.OKCancel && answer.Trim().StartsWith("c", StringComparison.OrdinalIgnoreCase)
            ? MessageBoxResult.Cancel : MessageBoxResult.OK;
    }

    /// <summary>
    /// What a person can see and touch: collapsed elements, closed popups and the pivot items
    /// not shown are left out.
    /// </summary>
    private static IEnumerable<UIElement> Visible(UIElement element)
    {
        if (element.Visibility == Visibility.Collapsed || (element is Popup popup && !popup.IsOpen))
        {
            return Enumerable.Empty<UIElement>();
        }
        var children = element.VisualChildren();
        if (element is Pivot pivot)
        {
            children = children.Skip(pivot.SelectedIndex).Take(1);
        }
        return new[] { element }.Concat(children.SelectMany(Visible));
    }

    /// <summary>
    /// Everything numbered: the page's visible elements, then the app bar's buttons and items.
    /// </summary>
    private static List<object> Numbered()
    {
        var all = Visible(Page).Cast<object>().ToList();
        if (Page.ApplicationBar != null)
        {
            all.AddRange(Page.ApplicationBar.Buttons.Cast<object>());
            all.AddRange(Page.ApplicationBar.MenuItems.Cast<object>());
        }
        return all;
    }

    private static object Resolve(string what)
    {
        var all = Numbered();
        if (int.TryParse(what, out var number))
        {
            return all[number];
        }
        return all.FirstOrDefault(e => e is FrameworkElement f && f.Name == what)
            ?? all.FirstOrDefault(e => Text(e) == what)
            ?? throw new InvalidOperationException("nothing called " + what + " is on the screen");
    }

    private static void Tap(object target)
    {
        if (target is ApplicationBarMenuItem item)
        {
            if (!item.IsEnabled)
            {
                Console.WriteLine("(" + item.Text + " is disabled)");
            }
            item.Tap();
        }
        else if (target is Control control && !control.IsEnabled)
        {
            Console.WriteLine("(disabled)");
        }
        else
        {
            ((UIElement)target).Tap();
        }
    }

    private static string Text(object element)
    {
        switch (element)
        {
            case TextBlock block:
                return block.Text;
            case TextBox box:
                return box.Text;
            case ContentControl content when content.Content is string text:
                return text;
            case PivotItem item:
                return item.Header?.ToString();
            case ApplicationBarMenuItem item:
                return item.Text;
            case WebBrowser browser:
                return browser.Source?.ToString();
            default:
                return null;
        }
    }

    private static void Show()
    {
        var depth = new Dictionary<object, int> { { Page, 0 } };
        var number = 0;
        foreach (var element in Numbered())
        {
            var line = new List<string> { (number++).ToString().PadLeft(3) + " " };
            if (element is UIElement ui)
            {
                if (ui.Parent != null && depth.TryGetValue(ui.Parent, out var d))
                {
                    depth[ui] = d + 1;
                }
                line[0] += new string(' ', 2 * depth.GetValueOrDefault(ui));
                line.Add(ui.GetType().Name);
                var name = (ui as FrameworkElement)?.Name;
                if (!string.IsNullOrEmpty(name))
                {
                    line.Add(name);
                }
                if (ui is Image image)
                {
                    line.Add(image.Source is BitmapSource bitmap ? "[" + bitmap.PixelWidth + "x" + bitmap.PixelHeight + " image]" : "[no image]");
                }
                if (ui is Pivot pivot)
                {
                    line.Add("pages: " + string.Join(" | ", pivot.Items.Cast<PivotItem>().Select((p, i) => (i == pivot.SelectedIndex ? "*" : "") + i + " " + p.Header)));
                }
                if (ui is Control control && !control.IsEnabled)
                {
                    line.Add("(disabled)");
                }
            }
            else
            {
                line[0] += element is ApplicationBarIconButton ? "app bar button" : "app bar menu item";
                if (!((ApplicationBarMenuItem)element).IsEnabled)
                {
                    line.Add("(disabled)");
                }
            }
            var text = Text(element);
            if (text != null && !(element is ApplicationBarMenuItem))
            {
                line.Add("\"" + text + "\"");
            }
            if (element is ApplicationBarMenuItem menuItem)
            {
                line.Insert(1, "\"" + menuItem.Text + "\"");
            }
            Console.WriteLine(string.Join(" ", line));
        }
    }

    /// <summary>
    /// An isostore: URI is a file in the app's isolated storage.
    /// </summary>
    private static string ImageFile(Uri uri)
    {
        if (uri == null || !uri.OriginalString.StartsWith("isostore:"))
        {
            return uri?.ToString();
        }
        using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        {
            var root = (string)typeof(IsolatedStorageFile).GetProperty("RootDirectory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store);
            return Path.Combine(root, uri.OriginalString.Substring("isostore:/".Length));
        }
    }
}
