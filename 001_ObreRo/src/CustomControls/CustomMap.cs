using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace ObreRo.CustomControls
{
    /// <summary>
    /// Map that keeps its custom pins for the platform renderer and reports camera moves and drags
    /// from it (the Android CustomMapRenderer calls OnMapMoved, OnDraggingStarted, OnDraggingEnded).
    /// </summary>
    public class CustomMap : Map
    {
        public List<CustomPin> CustomPins { get; set; } = new List<CustomPin>();

        public event EventHandler<MapEventArgs> MapMoved;
        public event EventHandler DraggingStarted;
        public event EventHandler DraggingEnded;

        public CustomMap()
        {
        }

        public void OnMapMoved(MapEventArgs e) => MapMoved?.Invoke(this, e);

        public void OnDraggingStarted() => DraggingStarted?.Invoke(this, EventArgs.Empty);

        public void OnDraggingEnded() => DraggingEnded?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The map's new centre and visible radius (in metres; 0 when unknown).
        /// </summary>
        public class MapEventArgs : EventArgs
        {
            public double Latitude { get; }
            public double Longitude { get; }
            public double Radius { get; }

            public MapEventArgs(double latitude, double longitude, double radius)
            {
                Latitude = latitude;
                Longitude = longitude;
                Radius = radius;
            }
        }
    }
}
