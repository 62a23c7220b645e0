// Stand-in for Android.Gms.Maps (+ .Model): a GoogleMap that keeps its markers and camera. The device's
// `move LAT LON` calls GoogleMap.Move, which drags the camera as a user's gesture does: the camera-move-started
// listener hears ReasonGesture, the camera moves, then CameraIdle is raised.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public class MapView : Android.Views.View
    {
        public MapView(Context context) : base(context) { }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public interface IOnCameraMoveStartedListener
        {
            void OnCameraMoveStarted(int reason);
        }

        public static class OnCameraMoveStartedListener
        {
            public const int ReasonGesture = 1;
            public const int ReasonApiAnimation = 2;
            public const int ReasonDeveloperAnimation = 3;
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        LatLng target = new LatLng(0, 0);
        IOnCameraMoveStartedListener moveStartedListener;

        /// <summary>Set by the map renderer: where the Forms map says the camera is, and what to tell it after a move.</summary>
        internal Func<LatLng> CameraSource;
        internal Action<LatLng> CameraMoved;

        /// <summary>
        /// Nothing in this stub raises InfoWindowClick, while the real map raises it when the user
        /// taps a marker's info window.
        /// </summary>
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler CameraIdle;

        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        public List<Marker> Markers { get; } = new List<Marker>();
        /// <summary>
        /// The zoom is always 15 in this stub, whatever happens to the map, while the real
        /// GoogleMap reports its current zoom.
        /// </summary>
        public CameraPosition CameraPosition => new CameraPosition(CameraSource?.Invoke() ?? target, 15);

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            return marker;
        }

        public void Clear() => Markers.Clear();
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;
        public void SetOnCameraMoveStartedListener(IOnCameraMoveStartedListener listener) => moveStartedListener = listener;

        /// <summary>The user drags the map so that it shows (latitude, longitude) (the device's `move`).</summary>
        public void Move(double latitude, double longitude)
        {
            moveStartedListener?.OnCameraMoveStarted(OnCameraMoveStartedListener.ReasonGesture);
            target = new LatLng(latitude, longitude);
            CameraMoved?.Invoke(target);
            CameraIdle?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Both values are kept exactly as given here, while the real LatLng clamps latitude to
        /// -90..90 and wraps longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override string ToString() => Latitude + ", " + Longitude;
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        public LatLng Target { get; }
        public float Zoom { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public BitmapDescriptor Icon { get; }

        public void Remove() => map.Markers.Remove(this);
    }
}
