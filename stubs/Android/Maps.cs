// Stand-in for Xamarin.Forms.Maps.Android: FormsMaps.Init and the MapRenderer, which puts a GoogleMap under a
// Forms Map, calls OnMapReady once OnElementChanged is done, adds a marker (CreateMarker) for each pin as pins
// come and go, and keeps the Forms map's VisibleRegion and the camera in step.
using System.Collections.Generic;
using System.Collections.Specialized;
using global::Android.Content;
using global::Android.Gms.Maps;
using global::Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// Init only sets IsInitialized in this stub, while the real one also initializes the
        /// Google Maps services for the activity.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        readonly Dictionary<Pin, Marker> markers = new Dictionary<Pin, Marker>();
        Map subscribed;

        public MapRenderer(Context context) : base(context) { }

        protected GoogleMap NativeMap { get; private set; }

        /// <summary>The native map (for the device's `move`).</summary>
        public GoogleMap GetGoogleMap() => NativeMap;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(new MapView(Context));
        }

        internal override void OnElementSet()
        {
            if (NativeMap == null && Element != null)
            {
                // Here the GoogleMap is made and handed to OnMapReady synchronously, while the
                // real renderer gets it later through the MapView's asynchronous map callback.
                var map = new GoogleMap();
                map.CameraSource = () => Element?.VisibleRegion is MapSpan span ? new LatLng(span.Center.Latitude, span.Center.Longitude) : null;
                map.CameraMoved = target => Element.VisibleRegion = new MapSpan(new Position(target.Latitude, target.Longitude),
                    Element.VisibleRegion?.Radius ?? Distance.FromKilometers(1));
                OnMapReady(map);
            }
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            if (subscribed != null) ((INotifyCollectionChanged)subscribed.Pins).CollectionChanged -= PinsChanged;
            subscribed = Element;
            ((INotifyCollectionChanged)Element.Pins).CollectionChanged += PinsChanged;
            AddPins(Element.Pins);
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) =>
            new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);

        void PinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                NativeMap.Clear();
                markers.Clear();
                AddPins(Element.Pins);
                return;
            }
            if (e.OldItems != null)
                foreach (Pin pin in e.OldItems)
                    if (markers.TryGetValue(pin, out var marker)) { marker.Remove(); markers.Remove(pin); }
            if (e.NewItems != null) AddPins(e.NewItems);
        }

        void AddPins(System.Collections.IEnumerable pins)
        {
            foreach (Pin pin in pins)
                if (!markers.ContainsKey(pin)) markers[pin] = NativeMap.AddMarker(CreateMarker(pin));
        }
    }
}
