extern alias DorvetecApp;

using AldaLix;
using DorvetecApp::App.Diagnostics;
using GalteZa;
using Xunit;

namespace Dorvetec.Tests.Model
{
    public class RunSetupTests
    {
        [Fact]
        public void The_update_interval_reaches_the_runner_in_hours_whatever_unit_it_is_set_in()
        {
            var setup = new DateParser(() => null);
            setup.SetUpdateInterval(90);
            setup.SetTimeUnitIndex((int)TimeUnit.Minutes);
            Assert.Equal(1.5, setup.GetUpdateIntervalHours(), 9);

            setup.SetUpdateInterval(2);
            setup.SetTimeUnitIndex((int)TimeUnit.Days);
            Assert.Equal(48.0, setup.GetUpdateIntervalHours(), 9);
        }

        [Fact]
        public void A_model_placed_on_the_map_turns_its_points_into_latitude_and_longitude_and_back()
        {
            var setup = new DateParser(() => null);
            setup.SetLatitude(45.0);
            setup.SetLongitude(7.0);
            var projection = setup.GetCoordinateSystem();

            // A kilometre north (z is south) and east of the origin.
            GeographicPoint point = projection.WorldToGeographic(new Vector3(1000.0, 0.0, -1000.0));
            Assert.True(point.Latitude > 45.0 && point.Longitude > 7.0);
            Vector3 back = projection.GeographicToWorld(point);
            Assert.Equal(1000.0, back.x, 6);
            Assert.Equal(-1000.0, back.z, 6);

            // The web map's tiles: at zoom 1 the origin of latitude and longitude is the corner of
            // tile 1,1, and tile 0,0 starts at the map's north-west corner.
            Vector2 tile = projection.GeographicToTile(new GeographicPoint(0.0, 0.0), 1);
            Assert.Equal(1.0, tile.x, 9);
            Assert.Equal(1.0, tile.y, 9);
            GeographicPoint corner = projection.TileToGeographic(0, 0, 1);
            Assert.Equal(-180.0, corner.Longitude, 9);
            Assert.Equal(85.0511, corner.Latitude, 4);
        }
    }
}
