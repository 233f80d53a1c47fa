// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): item views (CollectionView, CarouselView, ListView with cells), RefreshView, SwipeView and WebView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms item views. An ItemsView builds one view per source item from its
    /// template, adds each view as a logical child, and rebuilds all of them when the source is
    /// replaced or, through Host.OnMain, when an observable source changes. CarouselView keeps
    /// Position and CurrentItem in step through a syncing flag and runs its changed command.
    /// ListView, RefreshView and SwipeItem run their commands directly. WebView turns a change of
    /// source into Navigating and Navigated events without loading anything.
    /// </summary>
    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; set; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout() : base(ItemsLayoutOrientation.Vertical) { }
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly LinearItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly LinearItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }

    // Realises one view per item as logical children and keeps them in step with the source collection.
    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).SourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }

        readonly List<KeyValuePair<object, View>> realized = new List<KeyValuePair<object, View>>();
        INotifyCollectionChanged observed;

        // The items and their views, in order (for hosts).
        public IReadOnlyList<KeyValuePair<object, View>> RealizedItems => realized;


        internal IList<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        void SourceChanged(IEnumerable old, IEnumerable now)
        {
            if (observed != null)
                observed.CollectionChanged -= OnCollectionChanged;
            observed = now as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += OnCollectionChanged;
            Realize();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Host.OnMain(Realize);

        internal void Realize()
        {
            // Every item gets a view, and every view is discarded and rebuilt on each change.
            // Xamarin.Forms platform views create and recycle views only for visible items.
            foreach (var kv in realized)
                RemoveLogical(kv.Value);
            realized.Clear();
            foreach (var item in Items)
            {
                var view = DataTemplateExtensions.CreateItemView(ItemTemplate, item, this);
                realized.Add(new KeyValuePair<object, View>(item, view));
                AddLogical(view);
            }
            OnItemsRealized();
        }

        internal virtual void OnItemsRealized() { }
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), LinearItemsLayout.Vertical);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView), null);
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    }

    public interface IItemsLayout { }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    }

    public class CollectionView : SelectableItemsView { }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int previousPosition, int currentPosition) { PreviousPosition = previousPosition; CurrentPosition = currentPosition; }
        public int PreviousPosition { get; }
        public int CurrentPosition { get; }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).PositionDidChange((int)o, (int)n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).CurrentItemDidChange(o, n));
        public static readonly BindableProperty CurrentItemChangedCommandProperty = BindableProperty.Create(nameof(CurrentItemChangedCommand), typeof(ICommand), typeof(CarouselView), null);
        public static readonly BindableProperty CurrentItemChangedCommandParameterProperty = BindableProperty.Create(nameof(CurrentItemChangedCommandParameter), typeof(object), typeof(CarouselView), null);
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty PeekAreaInsetsProperty = BindableProperty.Create(nameof(PeekAreaInsets), typeof(Thickness), typeof(CarouselView), default(Thickness));
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(LinearItemsLayout), typeof(CarouselView), LinearItemsLayout.Horizontal);

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public ICommand CurrentItemChangedCommand { get => (ICommand)GetValue(CurrentItemChangedCommandProperty); set => SetValue(CurrentItemChangedCommandProperty, value); }
        public object CurrentItemChangedCommandParameter { get => GetValue(CurrentItemChangedCommandParameterProperty); set => SetValue(CurrentItemChangedCommandParameterProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public Thickness PeekAreaInsets { get => (Thickness)GetValue(PeekAreaInsetsProperty); set => SetValue(PeekAreaInsetsProperty, value); }
        public LinearItemsLayout ItemsLayout { get => (LinearItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        bool syncing;

        internal override void OnItemsRealized()
        {
            var items = Items;
            if (items.Count == 0)
                return;
            var cur = CurrentItem;
            var idx = cur != null ? items.IndexOf(cur) : -1;
            if (idx >= 0)
            {
                if (idx != Position)
                    Position = idx;
            }
            else
            {
                var pos = Math.Max(0, Math.Min(Position, items.Count - 1));
                if (pos != Position)
                    Position = pos;
                else
                    CurrentItem = items[pos];
            }
        }

        void PositionDidChange(int old, int now)
        {
            if (!syncing)
            {
                var items = Items;
                if (now >= 0 && now < items.Count)
                {
                    syncing = true;
                    CurrentItem = items[now];
                    syncing = false;
                }
            }
            // Only PositionChanged is raised here. Xamarin.Forms also raises CurrentItemChanged
            // when the current item changes.
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(old, now));
        }

        void CurrentItemDidChange(object old, object now)
        {
            if (!syncing)
            {
                var idx = Items.IndexOf(now);
                if (idx >= 0)
                {
                    syncing = true;
                    Position = idx;
                    syncing = false;
                }
            }
            // the parameter is often bound to CurrentItem itself: bring it up to date first
            RefreshBinding(CurrentItemChangedCommandParameterProperty);
            var cmd = CurrentItemChangedCommand;
            if (cmd != null && cmd.CanExecute(CurrentItemChangedCommandParameter))
                cmd.Execute(CurrentItemChangedCommandParameter);
        }
    }

    public abstract class Cell : Element { }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View view;
        public View View
        {
            get => view;
            set
            {
                RemoveLogical(view);
                view = value;
                AddLogical(view);
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    }

    public enum ListViewSelectionMode { None, Single }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ListView() { }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }

        internal void SendRefreshing()
        {
            IsRefreshing = true;
            RefreshCommand?.Execute(null);
        }
    }

    [ContentProperty(nameof(Content))]
    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                var rv = (RefreshView)b;
                if ((bool)n && !(bool)o)
                {
                    var cmd = rv.Command;
                    if (cmd != null && cmd.CanExecute(rv.CommandParameter))
                        cmd.Execute(rv.CommandParameter);
                }
            });
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null);
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    }

    public class SwipeItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwipeItem), null);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SwipeItem), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeItem), null);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(SwipeItem), true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        public void OnInvoked()
        {
            // Only the command runs here. In Xamarin.Forms, invoking a SwipeItem also raises its
            // Invoked event.
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter))
                cmd.Execute(CommandParameter);
        }
    }

    public class SwipeItems : System.Collections.ObjectModel.ObservableCollection<SwipeItem> { }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(SwipeDirection swipeDirection, bool isOpen = true) { SwipeDirection = swipeDirection; IsOpen = isOpen; }
        public SwipeDirection SwipeDirection { get; }
        public bool IsOpen { get; }
    }

    [ContentProperty(nameof(Content))]
    public class SwipeView : ContentView
    {
        public static readonly BindableProperty LeftItemsProperty = BindableProperty.Create(nameof(LeftItems), typeof(SwipeItems), typeof(SwipeView), null,
            propertyChanged: (b, o, n) => ((SwipeView)b).ItemsChanged((SwipeItems)o, (SwipeItems)n));
        public static readonly BindableProperty RightItemsProperty = BindableProperty.Create(nameof(RightItems), typeof(SwipeItems), typeof(SwipeView), null,
            propertyChanged: (b, o, n) => ((SwipeView)b).ItemsChanged((SwipeItems)o, (SwipeItems)n));
        public SwipeItems LeftItems { get => (SwipeItems)GetValue(LeftItemsProperty); set => SetValue(LeftItemsProperty, value); }
        public SwipeItems RightItems { get => (SwipeItems)GetValue(RightItemsProperty); set => SetValue(RightItemsProperty, value); }

        void ItemsChanged(SwipeItems old, SwipeItems now)
        {
            if (old != null)
            {
                old.CollectionChanged -= OnItems;
                foreach (var i in old)
                    RemoveLogical(i);
            }
            if (now != null)
            {
                now.CollectionChanged += OnItems;
                foreach (var i in now)
                    AddLogical(i);
            }
        }

        void OnItems(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (SwipeItem i in e.OldItems)
                    RemoveLogical(i);
            if (e.NewItems != null)
                foreach (SwipeItem i in e.NewItems)
                    AddLogical(i);
        }
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        internal void SendSwipe(SwipeDirection direction)
        {
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(direction, true));
        }
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
        public override string ToString() => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
        {
            Result = result;
        }
        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null,
            propertyChanged: (b, o, n) => ((WebView)b).SourceChanged((WebViewSource)n));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        void SourceChanged(WebViewSource source)
        {
            var url = (source as UrlWebViewSource)?.Url;
            // Nothing is loaded. Navigation is reported straight away, and any source that is not
            // a URL, such as HTML, is reported as about:blank. In Xamarin.Forms the platform
            // raises these events as a real page loads.
            Host.OnMain(() => SendNavigation(url ?? "about:blank", WebNavigationEvent.NewPage));
        }

        // Raises Navigating, then Navigated unless cancelled; returns false when the app cancelled it.
        public bool SendNavigation(string url, WebNavigationEvent kind)
        {
            var src = new UrlWebViewSource { Url = url };
            var ing = new WebNavigatingEventArgs(kind, src, url);
            Navigating?.Invoke(this, ing);
            if (ing.Cancel)
                return false;
            // Navigated always reports Success here, whereas Xamarin.Forms reports the actual
            // outcome of the load.
            Navigated?.Invoke(this, new WebNavigatedEventArgs(kind, src, url, WebNavigationResult.Success));
            return true;
        }

        public IPlatformElementConfiguration<T, WebView> On<T>() where T : IConfigPlatform => new PlatformConfig<T, WebView>(this);
    }
}
