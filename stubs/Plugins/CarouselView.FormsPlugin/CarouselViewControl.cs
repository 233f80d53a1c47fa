// Stand-in for CarouselView.FormsPlugin.Abstractions (CarouselViewControl): shows the ItemTemplate's view for the item at Position.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).OnItemsSourceChanged(oldValue as IEnumerable, newValue as IEnumerable));

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            coerceValue: (bindable, value) => ((CarouselViewControl)bindable).Clamp((int)value),
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).ShowCurrent());

        DataTemplate itemTemplate;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set
            {
                itemTemplate = value;
                ShowCurrent();
            }
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// ShowIndicators, ShowArrows, AnimateTransition, IsSwipeEnabled and both tint colours are
        /// only stored in this stub, and nothing reads them. The real control draws indicators and
        /// arrows, animates page changes and lets the user swipe between items.
        /// </summary>
        public bool ShowIndicators { get; set; }

        public bool ShowArrows { get; set; }

        public bool AnimateTransition { get; set; }

        public bool IsSwipeEnabled { get; set; } = true;

        public Color IndicatorsTintColor { get; set; }

        public Color CurrentPageIndicatorTintColor { get; set; }

        int Clamp(int position)
        {
            var count = ItemsSource?.Cast<object>().Count() ?? 0;
            return count == 0 || position < 0 ? 0 : position >= count ? count - 1 : position;
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            ShowCurrent();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowCurrent();

        void ShowCurrent()
        {
            var position = Clamp(Position);
            if (position != Position)
            {
                Position = position;
                return;
            }
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(position);
            if (item == null || itemTemplate == null)
            {
                Content = null;
                return;
            }
            var template = itemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : itemTemplate;
            var view = template.CreateContent() as View;
            if (view != null)
                view.BindingContext = item;
            Content = view;
        }
    }
}
