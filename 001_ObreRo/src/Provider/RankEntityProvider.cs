/*
 * Draws the page view model's active ranks onto a Xamarin.Forms map and reacts to pin taps. Each
 * rank gets a polygon styled from app colour resources and a pin at the polygon's centre, labelled
 * with its rank code. Tapping a pin parses that label back into a number, looks up the active rank
 * and writes the mapped result into the view model's RankData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreRo.ViewModels.RankPage;
using Xamarin.Forms.Maps;
using ObreRo.Extensions;
using ObreRo.Mapper;
using Xamarin.Forms;
using ObreRo.UseCases.Rank;

namespace ObreRo.Provider
{
    public class RankEntityProvider
    {
        private readonly RankLocationMapPageViewModel _rankLocationMapPageViewModel;

        public RankEntityProvider(RankLocationMapPageViewModel rankLocationMapPageViewModel)
        {
            _rankLocationMapPageViewModel = rankLocationMapPageViewModel;
        }

        /// <summary>
        /// Replaces the map's shapes and pins with one polygon and one pin for each active rank,
        /// iterating over a copy of the list, so a second call redraws without duplicating them.
        /// </summary>
        public void CreateRankShapes(Map map)
        {
            map.MapElements.Clear();
            map.Pins.Clear();
            _rankLocationMapPageViewModel.ActiveRankList.ToList().ForEach((rank) =>
            {
                var polygon = new Polygon
                {
                    StrokeWidth = 8,
                    StrokeColor = Color.FromHex(((Color)Application.Current.Resources["PolygonStrokeColor"]).ToHex()),
                    FillColor = Color.FromHex(((Color)Application.Current.Resources["PolygonFillColor"]).ToHex())
                };

                // Vertices are added in the order the rank stores them, so that order defines the
                // outline.
                rank.Rank.PolygonLatLng.ForEach(position => {
                    polygon.Geopath.Add(new Position(position.Lat, position.Lon));
                });
                
                map.MapElements.Add(polygon);

                var marker = CreateMarker(rank);

                map.Pins.Add(marker);
            });
        }

        public void MoveToRankLocation(List<Model.Ralmenia.response.LatLng> polygonLatLng,Map map)
        {
            // A null vertex list leaves the map where it is. Otherwise the view centres on the
            // polygon's centre with a 3 km radius, whatever the polygon's size.
            if(polygonLatLng == null) { return; }
            var center = polygonLatLng.GetCenter();
            var mapSpan = MapSpan.FromCenterAndRadius(new Position(center.Value.Latitude, center.Value.Longitude), Distance.FromKilometers(3));
            map.MoveToRegion(mapSpan);
        }

        Pin CreateMarker(RankViewModel viewModel)
        {
            var marker = new Pin()
            {
                Label = $"{viewModel.Rank.RankCode}",
                Type = PinType.Place,
            };
            marker.Address = $"{viewModel.Rank.RankName ?? ""}";
            marker.Position = viewModel.Rank.PolygonLatLng.GetCenter().Value;
            // Each new pin subscribes the tap handler, and the label set above is what that
            // handler parses. Changing the label format therefore changes how taps find a rank.
            marker.MarkerClicked += Pin_MarkerClicked;
            return marker;
        }

        private void Pin_MarkerClicked(object sender, PinClickedEventArgs e)
        {
            // Rank codes that aren't integers fail the parse and the tap does nothing. A numeric
            // label such as "42" looks up active rank 42.
            if(int.TryParse((sender as Pin).Label, out int id))
            {
                var rankUseCase = new RankUseCase(_rankLocationMapPageViewModel.ActiveRankList);
                var rank = rankUseCase.GetActiveRank(id);
                _rankLocationMapPageViewModel.RankData = MappingRankLocationPageViewModel.Map(rank);
            }
        }

    }
}
