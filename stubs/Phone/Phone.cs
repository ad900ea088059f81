// Stand-in for the Windows Phone 7 platform: Microsoft.Phone.Controls, .Shell, .Tasks, .Info,
// .Net.NetworkInformation and XNA's MediaLibrary. Pages, the app bar, tiles, tasks and the
// web browser behave as on a phone; what a person would answer goes through PhoneStandIn.Device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace PhoneStandIn
{
    /// <summary>
    /// A chooser task waiting for the person's answer.
    /// </summary>
    public interface IChooser
    {
        string Kind { get; }
        void Answer(string name, string value);
        void Cancel();
    }

    /// <summary>
    /// The phone's own side: its data folder, the chooser waiting for an answer, what the tasks
    /// open, and the Back key.
    /// </summary>
    public static class Device
    {
        private static readonly Stack<Action> backHandlers = new Stack<Action>();

        /// <summary>
        /// The folder of the phone's start-screen tiles and pictures: PHONE_DATA, or a folder of
        /// the user's.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                return Environment.GetEnvironmentVariable("PHONE_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "phone-standin");
            }
        }

        public static IChooser PendingChooser { get; internal set; }

        /// <summary>
        /// Raised with what the phone does for the app (a task it opens, a picture it saves) and
        /// its target.
        /// </summary>
        public static event Action<string, string> Opened;

        internal static void Open(string what, string target)
        {
            if (Opened != null)
            {
                Opened(what, target);
            }
            else
            {
                Console.WriteLine("[phone] " + what + ": " + target);
            }
        }

        public static void OnBack(Action close)
        {
            lock (backHandlers)
            {
                backHandlers.Push(close);
            }
        }

        /// <summary>
        /// The Back key: closes what was opened last over the app. False when nothing was open.
        /// </summary>
        public static bool Back()
        {
            Action close;
            lock (backHandlers)
            {
                if (backHandlers.Count == 0)
                {
                    return false;
                }
                close = backHandlers.Pop();
            }
            close();
            return true;
        }

        internal static string AppName
        {
            get { return Application.Current?.GetType().Assembly.GetName().Name ?? "app"; }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>
        /// Opens the page of the app that the URI names (/MainPage.xaml is the class MainPage),
        /// with the query string in its NavigationContext.
        /// </summary>
        public bool Navigate(Uri source)
        {
            // The phone's frame navigates asynchronously and keeps a back stack. This stub instead
            // builds the page and runs OnNavigatedTo before returning, keeps no history, and picks
            // the page class by file name alone, ignoring the URI's folders. A name with no page
            // class throws from First.
            var text = source.OriginalString;
            var query = text.Contains('?') ? text.Substring(text.IndexOf('?') + 1) : string.Empty;
            var name = Path.GetFileNameWithoutExtension(text.Split('?')[0]);
            var type = Application.Current.GetType().Assembly.GetTypes()
                .First(t => t.Name == name && typeof(PhoneApplicationPage).IsAssignableFrom(t));
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                page.NavigationContext.QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
            Content = page;
            page.OnNavigatedTo(new NavigationEventArgs(source));
            return true;
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }

        internal override void OnItemsChanged()
        {
            if (SelectedIndex == -1 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }
    }

    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
        public bool Cancel { get; set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// Loads pages over HTTP (through the process's proxy). It runs no script but the page's
    /// inline window.external.notify calls, each raising ScriptNotify while IsScriptEnabled.
    /// </summary>
    public class WebBrowser : Control
    {
        private static readonly Regex Script = new Regex(@"<script\b[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Notify = new Regex(@"window\.external\.notify\(\s*(['""])(.*?)\1\s*\)", RegexOptions.Singleline);
        private static readonly Regex Link = new Regex(@"<a\b[^>]*\bhref\s*=\s*(['""])(.*?)\1", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        public bool IsScriptEnabled { get; set; }
        public Uri Source { get; private set; }

        /// <summary>
        /// The page shown, as HTML.
        /// </summary>
        public string Html { get; private set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        /// <summary>
        /// The shown page's links, as absolute URIs.
        /// </summary>
        public IList<Uri> Links
        {
            get
            {
                return Html == null ? new List<Uri>() : Link.Matches(Html)
                    .Select(m => Source != null ? new Uri(Source, WebUtility.HtmlDecode(m.Groups[2].Value)) : new Uri(WebUtility.HtmlDecode(m.Groups[2].Value), UriKind.RelativeOrAbsolute))
                    .ToList();
            }
        }

        public void Navigate(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            Source = uri;
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient(new HttpClientHandler { Proxy = WebRequest.DefaultWebProxy }))
                    {
                        var html = await client.GetStringAsync(uri);
                        Dispatcher.BeginInvoke(() => Show(html));
                    }
                }
                catch (Exception e)
                {
                    Dispatcher.BeginInvoke(() => NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Uri = uri, Exception = e }));
                }
            });
        }

        public void NavigateToString(string html)
        {
            Source = null;
            Dispatcher.BeginInvoke(() => Show(html));
        }

        /// <summary>
        /// This stub always returns null and runs nothing; the phone's WebBrowser calls the named
        /// script function and returns its result.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args)
        {
            return null;
        }

        /// <summary>
        /// A touch on one of the page's links.
        /// </summary>
        public void FollowLink(int index)
        {
            Navigate(Links[index]);
        }

        /// <summary>
        /// No LoadCompleted or Navigated event is raised when a page is shown in this stub, unlike
        /// the phone's WebBrowser, which has both.
        /// </summary>
        private void Show(string html)
        {
            Html = html;
            if (!IsScriptEnabled)
            {
                return;
            }
            foreach (Match script in Script.Matches(html))
            {
                if (script.Value.Substring(0, script.Value.IndexOf('>')).Contains("src", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (Match call in Notify.Matches(script.Groups[1].Value))
                {
                    ScriptNotify?.Invoke(this, new NotifyEventArgs(call.Groups[2].Value));
                }
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        /// <summary>
        /// A touch, which does nothing while the item is disabled.
        /// </summary>
        public void Tap()
        {
            if (IsEnabled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    /// <summary>
    /// The app's secondary tiles on the start screen, kept in a file of the phone's.
    /// </summary>
    public sealed class ShellTile
    {
        private ShellTile(Uri navigationUri, StandardTileData data)
        {
            NavigationUri = navigationUri;
            Data = data;
        }

        public Uri NavigationUri { get; }

        /// <summary>
        /// What the tile shows.
        /// </summary>
        public StandardTileData Data { get; }

        /// <summary>
        /// This stub lists only secondary tiles; on the phone the first item of ActiveTiles is
        /// always the app's primary tile, pinned or not.
        /// </summary>
        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return Load(); }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            // This stub only records the tile, whereas on the phone Create also takes the person
            // to the start screen and so deactivates the app.
            var tiles = Load();
            if (tiles.Any(t => t.NavigationUri.ToString() == navigationUri.ToString()))
            {
                throw new InvalidOperationException("Tiles can only be created once for each navigation URI.");
            }
            tiles.Add(new ShellTile(navigationUri, (StandardTileData)initialData));
            Save(tiles);
        }

        public void Delete()
        {
            var tiles = Load();
            tiles.RemoveAll(t => t.NavigationUri.ToString() == NavigationUri.ToString());
            Save(tiles);
        }

        private static string FilePath
        {
            get { return Path.Combine(Device.DataDirectory, "tiles", Device.AppName + ".txt"); }
        }

        private static List<ShellTile> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new List<ShellTile>();
            }
            return File.ReadAllLines(FilePath).Where(l => l.Length > 0).Select(line =>
            {
                var f = line.Split('\t').Select(Uri.UnescapeDataString).ToArray();
                return new ShellTile(new Uri(f[0], UriKind.RelativeOrAbsolute), new StandardTileData
                {
                    Title = f[1],
                    BackContent = f[2],
                    BackgroundImage = f[3].Length > 0 ? new Uri(f[3], UriKind.RelativeOrAbsolute) : null
                });
            }).ToList();
        }

        private static void Save(List<ShellTile> tiles)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, tiles.Select(t => string.Join("\t", new[]
            {
                t.NavigationUri.OriginalString, t.Data.Title, t.Data.BackContent, t.Data.BackgroundImage?.OriginalString
            }.Select(s => Uri.EscapeDataString(s ?? string.Empty)))));
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Nothing in this stub raises Deactivated, and there is no Activated event. On the phone,
        /// Deactivated fires whenever the app leaves the foreground, for instance when a chooser is
        /// shown.
        /// </summary>
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// For the phone host: the app starts.
        /// </summary>
        public void Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        /// <summary>
        /// For the phone host: the app ends.
        /// </summary>
        public void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
    }

    public class PhoneNumberResult : TaskEventArgs
    {
        public string PhoneNumber { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    public class EmailResult : TaskEventArgs
    {
        public string Email { get; internal set; }
        public string DisplayName { get; internal set; }
    }

    /// <summary>
    /// Show hands the chooser to the phone, whose answer raises Completed.
    /// </summary>
    public abstract class ChooserBase<TTaskEventArgs> : IChooser where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public abstract string Kind { get; }

        public void Show()
        {
            Device.PendingChooser = this;
            Device.Open("chooser", Kind + " (answer: contact NAME VALUE, or contact cancel)");
        }

        public void Answer(string name, string value)
        {
            Complete(Result(name, value));
        }

        public void Cancel()
        {
            Complete((TTaskEventArgs)Activator.CreateInstance(typeof(TTaskEventArgs), true));
        }

        protected abstract TTaskEventArgs Result(string name, string value);

        private void Complete(TTaskEventArgs result)
        {
            Device.PendingChooser = null;
            if (result.TaskResult == TaskResult.None)
            {
                result.TaskResult = TaskResult.Cancel;
            }
            Completed?.Invoke(this, result);
        }
    }

    public sealed class PhoneNumberChooserTask : ChooserBase<PhoneNumberResult>
    {
        public override string Kind
        {
            get { return "phone number"; }
        }

        protected override PhoneNumberResult Result(string name, string value)
        {
            return new PhoneNumberResult { TaskResult = TaskResult.OK, DisplayName = name, PhoneNumber = value };
        }
    }

    public sealed class EmailAddressChooserTask : ChooserBase<EmailResult>
    {
        public override string Kind
        {
            get { return "e-mail address"; }
        }

        protected override EmailResult Result(string name, string value)
        {
            return new EmailResult { TaskResult = TaskResult.OK, DisplayName = name, Email = value };
        }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Device.Open("web browser", Uri?.ToString());
        }
    }

    public enum MarketplaceContentType
    {
        Applications = 1,
        Music = 2
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Device.Open("marketplace", ContentIdentifier);
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>
    /// Read from this machine.
    /// </summary>
    public static class DeviceStatus
    {
        public static string DeviceManufacturer
        {
            get { return ReadSystemFile("/sys/class/dmi/id/sys_vendor") ?? Environment.OSVersion.Platform.ToString(); }
        }

        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static string DeviceFirmwareVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }

        public static string DeviceHardwareVersion
        {
            get { return System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static long DeviceTotalMemory
        {
            // This is the memory the .NET garbage collector may use, which container limits can
            // lower, rather than the phone's installed memory.
            get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }
        }

        public static long ApplicationCurrentMemoryUsage
        {
            get { return Environment.WorkingSet; }
        }

        public static long ApplicationPeakMemoryUsage
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().PeakWorkingSet64; }
        }

        internal static string ReadSystemFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// DeviceUniqueId: 20 bytes made from this machine's id.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            // This stub knows only DeviceUniqueId and throws for any other name; the phone also
            // answers names such as DeviceName and DeviceTotalMemory.
            if (propertyName != "DeviceUniqueId")
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }
            var id = DeviceStatus.ReadSystemFile("/etc/machine-id") ?? Environment.MachineName;
            return SHA1.HashData(Encoding.UTF8.GetBytes(id));
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma
    }

    public static class NetworkInterface
    {
        /// <summary>
        /// The kind of this machine's first working interface other than loopback.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                var up = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                    && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback);
                if (up == null)
                {
                    return NetworkInterfaceType.None;
                }
                // This stub never reports mobile broadband and counts every other kind of up
                // interface as Ethernet, whereas a phone on a cellular link reports
                // MobileBroadbandGsm or MobileBroadbandCdma.
                return up.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211
                    ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet;
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// The phone's picture library: a Pictures folder in the phone's data folder.
    /// </summary>
    public class MediaLibrary
    {
        /// <summary>
        /// This stub returns the saved file's path, where XNA's SavePicture returns a Picture.
        /// </summary>
        public string SavePicture(string name, byte[] imageBuffer)
        {
            var folder = Path.Combine(Device.DataDirectory, "Pictures");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".jpg");
            for (var n = 2; File.Exists(path); n++)
            {
                path = Path.Combine(folder, name + " (" + n + ").jpg");
            }
            File.WriteAllBytes(path, imageBuffer);
            Device.Open("picture saved", path);
            return path;
        }
    }
}
