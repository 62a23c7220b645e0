/*
 * Google Maps renderer for CustomMap that picks a marker icon per pin type and reports camera
 * movement back to the Forms map. OnElementChanged keeps references to the CustomMap and its
 * CustomPins list. OnMapReady runs later, once the native map has loaded, and wires the info
 * window, camera-move-start and camera-idle callbacks that read those references. Markers are
 * matched to CustomPins by exact position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Android;
using Java.Lang;
using ObreRo.CustomControls;
using Xamarin.Forms.Maps;

[assembly: ExportRenderer(typeof(CustomMap), typeof(ObreRo.Droid.Renderers.CustomMapRenderer))]

namespace ObreRo.Droid.Renderers
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Holds the same list object as the map's CustomPins, not a copy, so pins added to it
        /// later are seen by lookups; it stays null until a CustomMap is attached.
        /// </summary>
        List<CustomPin> customPins;
        // Needed for Forms Map control
        private CustomMap _formsMap;
        // We need to pass our context to the base constructor
        public CustomMapRenderer(Android.Content.Context context) : base(context)
        {
            
        }
        // This is where we actually do our customization work on the control in the following methods
        // Fires when we're ready to do work with the native control
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var formsMap = (CustomMap)e.NewElement;
                customPins = formsMap.CustomPins;
                _formsMap = (CustomMap)e.NewElement;

            }
        }



        // This is a detour: The gmap is loaded asynchronously, so it's not present at the time
        // OnElementChanged is called. Therefore the setup of the native map happens here
        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            // These handlers are added on each OnMapReady call, and CameraIdle dereferences
            // _formsMap, so OnElementChanged must have set it first.
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);
            NativeMap.SetOnCameraMoveStartedListener(new CameraMoveStartedListener(_formsMap));
            NativeMap.CameraIdle+= CameraIdle;

        }
        void CameraIdle(object sender, EventArgs e)
        {
            _formsMap.OnMapMoved(new CustomMap.MapEventArgs(NativeMap.CameraPosition.Target.Latitude, NativeMap.CameraPosition.Target.Longitude, 0));
            _formsMap?.OnDraggingEnded();
        }
        // Controls the creation of the Marker
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var customPin = GetCustomPin(pin);
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            // customPin may be null when no CustomPin matches, and GetIconResId then falls back to
            // its default resource.
            marker.SetIcon(BitmapDescriptorFactory.FromResource(GetIconResId(customPin)));
   

            return marker;
        }
        private int GetIconResId(CustomPin customPin)
        {
            // Default icon, kept when the pin is null or when its type is not one of the three
            // handled below.
            int resourceId = 2131165560;

            if (customPin != null)
            {
                if (customPin.PinType == CustomPin.PinTypes.Mosque)
                {
                    resourceId = 2131165293;
                }
                else if (customPin.PinType == CustomPin.PinTypes.Karwaa)
                {
                    resourceId = customPin.IsSelected ? 2131165560 : 2131165560;
                }
                else if (customPin.PinType == CustomPin.PinTypes.User)
                {
                    resourceId = 2131165686;
                }
            }

            return resourceId;
        }
        // Fires when InfoWindow of the marker is pressed
        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                return;
            }
        }
        // Need to implement this interface to create the default InfoWindow
        public Android.Views.View GetInfoContents(Marker marker)
        {
            // Both adapter methods return null, which makes Google Maps draw its default info
            // window showing the title and snippet set in CreateMarker.
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                return null;
            }
            return null;
        }

        // Another method to be implemented for the InfoWindow
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            // Same as above
            return null;
        }
        private CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins ?? new List<CustomPin>())
            {
                // The first pin whose position equals the marker's wins, so two pins on the same
                // coordinates both resolve to the earlier one; a null list is treated as empty.
                if (pin.Position == position)
                {
                    return pin;
                }
            }


            return null;
        }

        private CustomPin GetCustomPin(Pin annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            // When the list has entries but none matches, this returns null without using the pin
            // itself; the fallback below runs only for a null or empty list.
            if (customPins != null && customPins.Count > 0)
            {
                foreach (var pin in customPins)
                {
                    if (pin.Position == position)
                    {
                        return pin;
                    }
                }
            }
            else if (annotation != null)
            {
                // The cast needs the pin to be a CustomPin instance and throws
                // InvalidCastException for a plain Pin; Karwaa pins return null and so get the
                // default icon.
                if (((CustomPin)annotation).PinType == CustomPin.PinTypes.Karwaa)
                    return null;
                else
                {
                    return (CustomPin)annotation;
                }

            }
            return null;
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can be passed to the native map as a Java listener.
    /// </summary>
    public class CameraMoveStartedListener : Java.Lang.Object, GoogleMap.IOnCameraMoveStartedListener
    {
        private readonly CustomMap _formsMap;

        public CameraMoveStartedListener(CustomMap formsMap)
        {
            _formsMap = formsMap;
        }
        public void OnCameraMoveStarted(int reason)
        {
            
            // Only user gestures count as dragging, so camera moves from animations or from code
            // do not raise OnDraggingStarted.
            if (reason == GoogleMap.OnCameraMoveStartedListener.ReasonGesture)
            {
                _formsMap?.OnDraggingStarted();
            }
        } 
    }
}
