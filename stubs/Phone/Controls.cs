// Stand-in for Silverlight's System.Windows.Controls as Windows Phone 7 has it: the controls the
// two apps' XAML and code name, holding their children and raising their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList RemovedItems { get; }
        public IList AddedItems { get; }
    }

    /// <summary>
    /// The children of a panel: adding joins a child to the tree, removing takes it out.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item.Parent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.Release(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            items.ForEach(owner.Release);
        }

        protected override void SetItem(int index, UIElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// This stub always returns true and moves no focus, whereas Silverlight's Focus returns
        /// false when the control cannot take focus.
        /// </summary>
        public bool Focus()
        {
            return true;
        }
    }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get
            {
                return content;
            }
            set
            {
                Release(content as UIElement);
                content = value;
                Adopt(content as UIElement);
            }
        }

        public override IEnumerable<UIElement> VisualChildren()
        {
            return content is UIElement element ? new[] { element } : Enumerable.Empty<UIElement>();
        }
    }

    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get
            {
                return content;
            }
            set
            {
                Release(content);
                content = value;
                Adopt(content);
            }
        }

        public override IEnumerable<UIElement> VisualChildren()
        {
            return content == null ? Enumerable.Empty<UIElement>() : new[] { content };
        }
    }

    public class Page : UserControl
    {
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; }

        public override IEnumerable<UIElement> VisualChildren()
        {
            return Children;
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class TextBox : Control
    {
        private string text = string.Empty;

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                value = value ?? string.Empty;
                if (value != text)
                {
                    text = value;
                    TargetChanged("Text");
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// What a person does on the keyboard: the new text, then the Enter key.
        /// </summary>
        public void Type(string value)
        {
            Text = value;
            RaiseKeyDown(Key.Enter);
        }
    }

    /// <summary>
    /// Shows its Items, or one element for each item of ItemsSource built from ItemTemplate.
    /// </summary>
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        private readonly List<UIElement> containers = new List<UIElement>();

        public ItemsControl()
        {
            var items = new ObservableCollection<object>();
            items.CollectionChanged += (s, e) => Generate();
            Items = items;
        }

        public IList Items { get; }
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// This stub does not follow changes inside the source; only assigning ItemsSource again
        /// regenerates the items. Silverlight also tracks an INotifyCollectionChanged source, and
        /// it throws when Items is not empty at assignment.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return itemsSource;
            }
            set
            {
                itemsSource = value;
                Generate();
            }
        }

        internal IEnumerable<object> ShownItems
        {
            get { return (itemsSource ?? Items).Cast<object>(); }
        }

        public override IEnumerable<UIElement> VisualChildren()
        {
            return containers;
        }

        private void Generate()
        {
            containers.ForEach(Release);
            containers.Clear();
            foreach (var item in ShownItems)
            {
                var container = item as UIElement;
                if (container == null)
                {
                    container = ItemTemplate != null ? (UIElement)ItemTemplate.LoadContent() : new TextBlock { Text = item?.ToString() };
                    ((FrameworkElement)container).DataContext = item;
                }
                containers.Add(container);
                Adopt(container);
            }
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged()
        {
        }
    }

    public class ListBox : Selector
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// There is no CommandParameter in this stub, so CanExecute and Execute always get null;
        /// Silverlight passes the button's CommandParameter.
        /// </summary>
        public ICommand Command { get; set; }

        public override void Tap()
        {
            base.Tap();
            Click?.Invoke(this, new RoutedEventArgs());
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }

    /// <summary>
    /// In this stub a tap toggles nothing, whereas Silverlight's ToggleButton flips IsChecked and
    /// raises Checked or Unchecked, neither of which exists here.
    /// </summary>
    public class ToggleButton : ButtonBase
    {
    }

    public class Popup : FrameworkElement
    {
        private UIElement child;

        /// <summary>
        /// Setting IsOpen does nothing else in this stub; Silverlight's Popup also raises Opened
        /// and Closed.
        /// </summary>
        public bool IsOpen { get; set; }

        public UIElement Child
        {
            get
            {
                return child;
            }
            set
            {
                Release(child);
                child = value;
                Adopt(child);
            }
        }

        public override IEnumerable<UIElement> VisualChildren()
        {
            return child == null ? Enumerable.Empty<UIElement>() : new[] { child };
        }
    }

    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Read-only in this stub, unlike Silverlight, where setting SelectedItem selects that
        /// item.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedIndex >= 0 ? ShownItems.ElementAt(selectedIndex) : null; }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                if (value < -1 || value >= ShownItems.Count())
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                if (value != selectedIndex)
                {
                    var removed = SelectedItem;
                    selectedIndex = value;
                    TargetChanged("SelectedIndex");
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                        removed == null ? new object[0] : new[] { removed },
                        SelectedItem == null ? new object[0] : new[] { SelectedItem }));
                }
            }
        }

        /// <summary>
        /// Here any regeneration clears the selection, even when an item is only added; Silverlight
        /// keeps the selected item when others are added.
        /// </summary>
        internal override void OnItemsChanged()
        {
            if (selectedIndex >= 0)
            {
                selectedIndex = -1;
                TargetChanged("SelectedIndex");
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new object[0], new object[0]));
            }
        }
    }
}
