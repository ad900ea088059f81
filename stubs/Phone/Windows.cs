// Stand-in for Silverlight's System.Windows core as Windows Phone 7 has it: dependency
// properties, the element tree with its Loaded and Unloaded events, inherited DataContext and
// bindings, Application and MessageBox. Only what the two apps call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyPropertyChangedEventArgs
    {
        public DependencyProperty Property { get; internal set; }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, PropertyMetadata metadata)
        {
            Name = name;
            Metadata = metadata ?? new PropertyMetadata(null);
        }

        internal string Name { get; }
        internal PropertyMetadata Metadata { get; }

        /// <summary>
        /// The property type and owner type are ignored in this stub and the same name can be
        /// registered more than once, so SetValue accepts a value of any type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, typeMetadata);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        public object GetValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out var value) ? value : dp.Metadata.DefaultValue;
        }

        /// <summary>
        /// This stub has no thread check, so SetValue works from any thread, unlike Silverlight,
        /// which throws an invalid cross-thread access error when a dependency object is touched
        /// off the UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            values[dp] = value;
            if (!Equals(old, value) && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs { Property = dp, OldValue = old, NewValue = value });
            }
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left, Center, Right, Stretch
    }

    public enum VerticalAlignment
    {
        Top, Center, Bottom, Stretch
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public override string ToString()
        {
            return Left + "," + Top + "," + Right + "," + Bottom;
        }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class UIElement : DependencyObject
    {
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event KeyEventHandler KeyDown;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        public Visibility Visibility { get; set; }

        /// <summary>
        /// The element that holds this one in the tree.
        /// </summary>
        public UIElement Parent { get; internal set; }

        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// The elements this one holds, in order.
        /// </summary>
        public virtual IEnumerable<UIElement> VisualChildren()
        {
            return Enumerable.Empty<UIElement>();
        }

        /// <summary>
        /// A touch on the element: a press and a release.
        /// </summary>
        public virtual void Tap()
        {
            var args = new MouseButtonEventArgs();
            MouseLeftButtonDown?.Invoke(this, args);
            MouseLeftButtonUp?.Invoke(this, args);
        }

        internal void RaiseKeyDown(Key key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs { Key = key });
        }

        /// <summary>
        /// Joins a child to this element: it inherits the DataContext, and is loaded if this is.
        /// </summary>
        internal void Adopt(UIElement child)
        {
            if (child == null)
            {
                return;
            }
            child.Parent = this;
            child.ContextChanged();
            if (IsLoaded)
            {
                child.SetLoaded(true);
            }
        }

        internal void Release(UIElement child)
        {
            if (child != null && child.Parent == this)
            {
                child.Parent = null;
                child.SetLoaded(false);
            }
        }

        internal void SetLoaded(bool loaded)
        {
            if (IsLoaded == loaded)
            {
                return;
            }
            IsLoaded = loaded;
            if (loaded)
            {
                OnLoaded();
            }
            foreach (var child in VisualChildren().ToList())
            {
                child.SetLoaded(loaded);
            }
            if (!loaded)
            {
                OnUnloaded();
            }
        }

        internal virtual void OnLoaded()
        {
        }

        internal virtual void OnUnloaded()
        {
        }

        internal virtual void ContextChanged()
        {
            foreach (var child in VisualChildren().ToList())
            {
                child.ContextChanged();
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>
        /// The stub has no layout pass, so ActualWidth and ActualHeight just echo Width and Height,
        /// giving 0 when unset, unlike Silverlight, where they come from layout.
        /// </summary>
        public double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        /// <summary>
        /// Inherited from the parents unless set here.
        /// </summary>
        public object DataContext
        {
            get
            {
                if (hasDataContext)
                {
                    return dataContext;
                }
                for (var parent = Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is FrameworkElement element && element.hasDataContext)
                    {
                        return element.dataContext;
                    }
                }
                return null;
            }
            set
            {
                dataContext = value;
                hasDataContext = true;
                ContextChanged();
            }
        }

        public object FindName(string name)
        {
            return Find(this, name);
        }

        /// <summary>
        /// The stub searches the element tree depth first and returns the first element with a
        /// matching Name; Silverlight looks names up in the XAML namescope instead.
        /// </summary>
        private static UIElement Find(UIElement element, string name)
        {
            if (element is FrameworkElement framework && framework.Name == name)
            {
                return element;
            }
            return element.VisualChildren().Select(child => Find(child, name)).FirstOrDefault(found => found != null);
        }

        internal override void ContextChanged()
        {
            foreach (var binding in Bindings)
            {
                binding.Refresh();
            }
            base.ContextChanged();
        }

        /// <summary>
        /// Called by an element when a property that a two-way binding can carry back changes.
        /// </summary>
        internal void TargetChanged(string property)
        {
            foreach (var binding in Bindings.Where(b => b.TargetProperty == property))
            {
                binding.WriteBack();
            }
        }

        internal override void OnLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal override void OnUnloaded()
        {
            Unloaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    /// <summary>
    /// Kept from the XAML and built once for each item it shows.
    /// </summary>
    public class DataTemplate
    {
        internal Func<UIElement> Build;

        public DependencyObject LoadContent()
        {
            return Build();
        }
    }

    public class Application
    {
        private UIElement rootVisual;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        /// <summary>
        /// Setting the root joins its whole tree to the screen, so each element gets Loaded.
        /// </summary>
        public UIElement RootVisual
        {
            get
            {
                return rootVisual;
            }
            set
            {
                rootVisual?.SetLoaded(false);
                rootVisual = value;
                rootVisual?.SetLoaded(true);
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public static class MessageBox
    {
        /// <summary>
        /// Set by the phone host: shows the message and returns the person's answer.
        /// </summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Host;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The stub throws when no host has been set, instead of showing a dialog.
            if (Host == null)
            {
                throw new InvalidOperationException("No phone host shows message boxes.");
            }
            return Host(messageBoxText, caption, button);
        }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            // The stub always returns false, even inside a designer.
            get { return false; }
        }
    }
}

namespace System.Windows.Threading
{
    using System.Collections.Concurrent;
    using System.Runtime.ExceptionServices;
    using System.Threading;

    /// <summary>
    /// The one UI thread: actions run on it one at a time, in the order they were posted.
    /// </summary>
    public sealed class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;

        public static Dispatcher UI { get; } = new Dispatcher();

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// In this stub BeginInvoke returns nothing, while Silverlight returns a
        /// DispatcherOperation. The UI thread is created on the first call.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                if (thread == null)
                {
                    thread = new Thread(Run) { IsBackground = true, Name = "UI" };
                    thread.Start();
                }
            }
            queue.Add(a);
        }

        /// <summary>
        /// For the host: runs the action on the UI thread after what is queued, and waits for it.
        /// </summary>
        public void Invoke(Action a)
        {
            if (CheckAccess())
            {
                a();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private void Run()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception thrown by a queued action is written to standard error and the
                    // loop goes on with the next action, unlike Silverlight, which raises
                    // Application.UnhandledException.
                    Console.Error.WriteLine("Unhandled on the UI thread: " + e);
                }
            }
        }
    }
}

namespace System.Windows.Data
{
    using System.Globalization;

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0,
        Enter = 3
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The stand-in has no layout, so every touch is at the element's origin.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point(0, 0);
        }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public Exception Exception { get; internal set; }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }
}
