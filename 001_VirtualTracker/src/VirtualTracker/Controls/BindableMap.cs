/*
 * Extends the Xamarin.Forms map with two bindable properties. Setting MapPosition recentres the
 * view on a one-mile radius around it, and setting MapPins copies that sequence into the map's own
 * Pins. When the bound sequence raises CollectionChanged, the pins are rebuilt from it on the main
 * thread. Whenever MapPins is replaced, the handler moves from the old sequence to the new one.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace VirtualTracker.Controls
{
    public class BindableMap : Map
    {
        public static readonly BindableProperty MapPositionProperty = BindableProperty.Create(nameof(MapPosition), typeof(Position), typeof(BindableMap), default(Position),
            propertyChanged: (b, o, n) => ((BindableMap)b).MoveToRegion(MapSpan.FromCenterAndRadius((Position)n, Distance.FromMiles(1))));

        public static readonly BindableProperty MapPinsProperty = BindableProperty.Create(nameof(MapPins), typeof(IEnumerable<Pin>), typeof(BindableMap), null,
            propertyChanged: (b, o, n) => ((BindableMap)b).OnMapPinsChanged(o as IEnumerable<Pin>, n as IEnumerable<Pin>));

        public Position MapPosition
        {
            get { return (Position)GetValue(MapPositionProperty); }
            set { SetValue(MapPositionProperty, value); }
        }

        public IEnumerable<Pin> MapPins
        {
            get { return (IEnumerable<Pin>)GetValue(MapPinsProperty); }
            set { SetValue(MapPinsProperty, value); }
        }

        private void OnMapPinsChanged(IEnumerable<Pin> oldPins, IEnumerable<Pin> newPins)
        {
            // Unhooking the old collection keeps it from rebuilding the pins after it has been
            // replaced.
            if (oldPins is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnPinsCollectionChanged;
            }
            if (newPins is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnPinsCollectionChanged;
            }
            ShowPins();
        }

        private void OnPinsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(ShowPins);
        }

        private void ShowPins()
        {
            // Rebuilds everything rather than applying only the changed items, so a null MapPins
            // leaves the map with no pins.
            Pins.Clear();
            if (MapPins != null)
            {
                foreach (var pin in MapPins)
                {
                    Pins.Add(pin);
                }
            }
        }
    }
}
