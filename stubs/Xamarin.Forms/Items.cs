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
    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; set; }
        public SnapPointsType SnapPointsType { get; set; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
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
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }

        readonly List<KeyValuePair<object, View>> realized = new List<KeyValuePair<object, View>>();
        INotifyCollectionChanged observed;

        // The items and their views, in order (for hosts).
        public IReadOnlyList<KeyValuePair<object, View>> RealizedItems => realized;

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }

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
            foreach (var kv in realized)
                RemoveLogical(kv.Value);
            realized.Clear();
            foreach (var item in Items)
            {
                var view = DataTemplateExtensions.CreateItemView(ItemTemplate, item, this);
                realized.Add(new KeyValuePair<object, View>(item, view));
                AddLogical(view);
            }
            if (realized.Count == 0 && EmptyView != null)
            {
                var empty = EmptyView as View ?? new Label { Text = EmptyView.ToString() };
                realized.Add(new KeyValuePair<object, View>(null, empty));
                AddLogical(empty);
            }
            OnItemsRealized();
        }

        internal virtual void OnItemsRealized() { }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), LinearItemsLayout.Vertical);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView), null);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(StructuredItemsView), null);
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
    }

    public interface IItemsLayout { }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).SelectedChanged(o, n));
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        public IList<object> SelectedItems { get; set; } = new List<object>();
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void SelectedChanged(object old, object now)
        {
            SelectedItems = now == null ? new List<object>() : new List<object> { now };
            var prev = old == null ? new List<object>() : new List<object> { old };
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter))
                cmd.Execute(SelectionChangedCommandParameter);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(prev, (List<object>)SelectedItems));
        }
    }

    public class GroupableItemsView : SelectableItemsView
    {
        public bool IsGrouped { get; set; }
    }

    public class CollectionView : GroupableItemsView { }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int previousPosition, int currentPosition) { PreviousPosition = previousPosition; CurrentPosition = currentPosition; }
        public int PreviousPosition { get; }
        public int CurrentPosition { get; }
    }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        public CurrentItemChangedEventArgs(object previousItem, object currentItem) { PreviousItem = previousItem; CurrentItem = currentItem; }
        public object PreviousItem { get; }
        public object CurrentItem { get; }
    }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).PositionDidChange((int)o, (int)n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).CurrentItemDidChange(o, n));
        public static readonly BindableProperty CurrentItemChangedCommandProperty = BindableProperty.Create(nameof(CurrentItemChangedCommand), typeof(ICommand), typeof(CarouselView), null);
        public static readonly BindableProperty CurrentItemChangedCommandParameterProperty = BindableProperty.Create(nameof(CurrentItemChangedCommandParameter), typeof(object), typeof(CarouselView), null);
        public static readonly BindableProperty PositionChangedCommandProperty = BindableProperty.Create(nameof(PositionChangedCommand), typeof(ICommand), typeof(CarouselView), null);
        public static readonly BindableProperty PositionChangedCommandParameterProperty = BindableProperty.Create(nameof(PositionChangedCommandParameter), typeof(object), typeof(CarouselView), null);
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsBounceEnabledProperty = BindableProperty.Create(nameof(IsBounceEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(CarouselView), false);
        public static readonly BindableProperty PeekAreaInsetsProperty = BindableProperty.Create(nameof(PeekAreaInsets), typeof(Thickness), typeof(CarouselView), default(Thickness));
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(LinearItemsLayout), typeof(CarouselView), LinearItemsLayout.Horizontal);
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView), null);

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public ICommand CurrentItemChangedCommand { get => (ICommand)GetValue(CurrentItemChangedCommandProperty); set => SetValue(CurrentItemChangedCommandProperty, value); }
        public object CurrentItemChangedCommandParameter { get => GetValue(CurrentItemChangedCommandParameterProperty); set => SetValue(CurrentItemChangedCommandParameterProperty, value); }
        public ICommand PositionChangedCommand { get => (ICommand)GetValue(PositionChangedCommandProperty); set => SetValue(PositionChangedCommandProperty, value); }
        public object PositionChangedCommandParameter { get => GetValue(PositionChangedCommandParameterProperty); set => SetValue(PositionChangedCommandParameterProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public bool IsBounceEnabled { get => (bool)GetValue(IsBounceEnabledProperty); set => SetValue(IsBounceEnabledProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public Thickness PeekAreaInsets { get => (Thickness)GetValue(PeekAreaInsetsProperty); set => SetValue(PeekAreaInsetsProperty, value); }
        public LinearItemsLayout ItemsLayout { get => (LinearItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }
        public bool IsScrollAnimated { get; set; } = true;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;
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
            var cmd = PositionChangedCommand;
            if (cmd != null && cmd.CanExecute(PositionChangedCommandParameter))
                cmd.Execute(PositionChangedCommandParameter);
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
            var cmd = CurrentItemChangedCommand;
            if (cmd != null && cmd.CanExecute(CurrentItemChangedCommandParameter))
                cmd.Execute(CurrentItemChangedCommandParameter);
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(old, now));
        }
    }

    public class IndicatorView : View
    {
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
    }

    public abstract class Cell : Element
    {
        public event EventHandler Tapped;
        public bool IsEnabled { get; set; } = true;
        public double Height { get; set; } = -1;
        internal void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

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

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).Items.IndexOf(n))));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ListView() { }
        public ListView(ListViewCachingStrategy strategy) { }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public object Header { get; set; }
        public object Footer { get; set; }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;
        public void BeginRefresh() => IsRefreshing = true;
        public void EndRefresh() => IsRefreshing = false;

        internal void SendRefreshing()
        {
            IsRefreshing = true;
            RefreshCommand?.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        internal void SendItemTapped(object item)
        {
            var idx = Items.IndexOf(item);
            if (SelectionMode != ListViewSelectionMode.None)
                SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, idx));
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
                    rv.Refreshing?.Invoke(rv, EventArgs.Empty);
                }
            });
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null);
        public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), Color.Default);
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }
        public event EventHandler Refreshing;
    }

    public class SwipeItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwipeItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(SwipeItem), null);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SwipeItem), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeItem), null);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(SwipeItem), true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public event EventHandler<EventArgs> Invoked;

        public void OnInvoked()
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter))
                cmd.Execute(CommandParameter);
            Invoked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SwipeItems : System.Collections.ObjectModel.ObservableCollection<SwipeItem>
    {
        public SwipeMode Mode { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(SwipeDirection swipeDirection, bool isOpen = true) { SwipeDirection = swipeDirection; IsOpen = isOpen; }
        public SwipeDirection SwipeDirection { get; }
        public bool IsOpen { get; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public SwipeStartedEventArgs(SwipeDirection swipeDirection) { SwipeDirection = swipeDirection; }
        public SwipeDirection SwipeDirection { get; }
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
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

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
        public void Open(OpenSwipeItem item) { }
        public void Close() { }

        internal void SendSwipe(SwipeDirection direction)
        {
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs(direction));
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(direction, true));
            var items = direction == SwipeDirection.Right ? LeftItems : direction == SwipeDirection.Left ? RightItems : null;
            if (items != null && items.Mode == SwipeMode.Execute && items.Count > 0)
                items[0].OnInvoked();
        }
    }

    public enum OpenSwipeItem { LeftItems, TopItems, RightItems, BottomItems }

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
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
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
        public static readonly BindableProperty CanGoBackProperty = BindableProperty.Create(nameof(CanGoBack), typeof(bool), typeof(WebView), false);
        public static readonly BindableProperty CanGoForwardProperty = BindableProperty.Create(nameof(CanGoForward), typeof(bool), typeof(WebView), false);
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public bool CanGoBack => (bool)GetValue(CanGoBackProperty);
        public bool CanGoForward => (bool)GetValue(CanGoForwardProperty);
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        // Scripts the app asked the page to run (hosts may show them).
        public IList<string> EvaluatedScripts { get; } = new List<string>();

        void SourceChanged(WebViewSource source)
        {
            var url = (source as UrlWebViewSource)?.Url;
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
            Navigated?.Invoke(this, new WebNavigatedEventArgs(kind, src, url, WebNavigationResult.Success));
            return true;
        }

        public IPlatformElementConfiguration<T, WebView> On<T>() where T : IConfigPlatform => new PlatformConfig<T, WebView>(this);
        public void Eval(string script) => EvaluatedScripts.Add(script);
        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            EvaluatedScripts.Add(script);
            return Task.FromResult<string>(null);
        }
        public void GoBack() { }
        public void GoForward() { }
        public void Reload() => SourceChanged(Source);
    }
}
