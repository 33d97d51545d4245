using System;
using System.Collections;
using System.IO;
using Bentley.Civil.DTM;
using Bentley.Geometry;
using CyvaRex;
using Xunit;

namespace CyvaRex.Tests
{
    public class TriangulationTests : TestFolder
    {
        [Fact]
        public void TriangulateUpdatesCountsAndBoundsAndSavesBothFiles()
        {
            Surface s = Plane("Ground");
            s.SetTriangulationParamaters(0.001, 0.001, DTMEdgeOption.Both, 0.0);
            string error = null;
            Assert.True(s.Triangulate(ref error, dir));
            Assert.Equal("", error);
            Assert.Equal(200, s.TriangleCount);
            Assert.Equal(121, s.FeatureRandomCount);
            Assert.Equal(0.0, s.MinEasting);
            Assert.Equal(100.0, s.MaxNorthing);
            Assert.Equal(100.0, s.MinElevation);
            Assert.Equal(110.0, s.MaxElevation);
            Assert.True(s.TriangulationSecs >= 0.0);
            Assert.False(s.GeometryHasChanged);
            Assert.Null(s.GetDTM);

            SurfaceList loaded = new SurfaceList();
            loaded.LoadSurfaceList(dir);
            Assert.Equal(200, loaded.GetSurfaceReferenceByName("Ground").TriangleCount);
            Assert.Equal(105.5, loaded.GetElevationFromSurface(dir, "Ground", 55, 45), 9);

            // A triangulation whose model cannot be saved gives false.
            Surface top = Plane("Top");
            Directory.CreateDirectory(dir + "Top.tin");
            Assert.False(top.Triangulate(ref error, dir));
            Assert.True(top.GeometryHasChanged);
        }

        [Fact]
        public void TooFewPointsGiveFalseAndAMessage()
        {
            Surface s = Add("Ground");
            s.AddSpotFeature(new DPoint3d(0, 0, 1), dir);
            s.AddSpotFeature(new DPoint3d(10, 0, 1), dir);
            s.AddSpotFeature(new DPoint3d(10, 0, 2), dir);
            string error = null;
            Assert.False(s.Triangulate(ref error, dir));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void ElevationIsOnTheSurfaceAndNullOffItOrInAVoid()
        {
            Plane("Ground");
            Add("Other");
            string error = null;
            Surface s = list.GetSurfaceReferenceByName("Ground");
            s.Triangulate(ref error, dir);
            Assert.Equal(105.5, list.GetElevationFromSurface(dir, "Ground", 55, 45), 9);
            Assert.Equal(105.5, list.GetElevationFromActiveSurface(dir, 55, 45), 9);
            Assert.Equal(-99999, list.GetElevationFromSurface(dir, "Ground", 200, 200));
            Assert.Equal(-99999, list.GetElevationFromSurface(dir, "none", 55, 45));
            Assert.Equal(-99999, list.GetElevationFromSurface(dir, "Other", 55, 45));

            s.AddFeatureByPointString(Points(40, 40, 104, 60, 40, 106, 60, 60, 106, 40, 60, 104), DTMFeatureType.Void, dir);
            s.AddFeatureByPointString(Points(48, 48, 0, 52, 48, 0, 52, 52, 0, 48, 52, 0), DTMFeatureType.Island, dir);
            Assert.True(s.Triangulate(ref error, dir));
            Assert.Equal(-99999, s.DrapeToGetElevation(dir, 45, 55));
            Assert.Equal(105.0, s.DrapeToGetElevation(dir, 50, 50), 9);
            Assert.Equal(103.5, s.DrapeToGetElevation(dir, 35, 55), 9);
        }

        [Fact]
        public void BoundaryAndMaximumLengthDropOuterTriangles()
        {
            Surface s = Plane("Ground");
            s.AddSpotFeature(new DPoint3d(200, 50, 120), dir);
            s.SetTriangulationParamaters(0.001, 0.001, DTMEdgeOption.Both, 50.0);
            string error = null;
            Assert.True(s.Triangulate(ref error, dir));
            Assert.Equal(200, s.TriangleCount);
            Assert.Equal(-99999, s.DrapeToGetElevation(dir, 105, 50));

            s.AddFeatureByPointString(Points(0, 0, 100, 50, 0, 105, 50, 50, 105, 0, 50, 100), DTMFeatureType.HullLine, dir);
            s.SetTriangulationParamaters(0.001, 0.001, DTMEdgeOption.Both, 0.0);
            Assert.True(s.Triangulate(ref error, dir));
            Assert.Equal(50, s.TriangleCount);
            Assert.Equal(-99999, s.DrapeToGetElevation(dir, 55, 45));
            Assert.Equal(104.5, s.DrapeToGetElevation(dir, 45, 45), 9);
        }

        [Fact]
        public void BreaklineIsKeptAsEdgesWithItsOwnHeights()
        {
            Surface s = Add("Ground");
            s.AddSpotFeature(Points(0, 0, 0, 100, 0, 0, 100, 100, 0, 0, 100, 0, 50, 60, 3, 50, 40, 3), dir);
            s.AddFeatureByPointString(Points(1, 50, 10, 99, 50, 20), DTMFeatureType.Breakline, dir);
            string error = null;
            Assert.True(s.Triangulate(ref error, dir));
            Assert.Equal(15.0, s.DrapeToGetElevation(dir, 50, 50), 9);
        }

        [Fact]
        public void ProfileGivesDrapedPointsAndTheHighestElevation()
        {
            Plane("Ground");
            string error = null;
            list.GetSurfaceReferenceByName("Ground").Triangulate(ref error, dir);

            DTMDrapedLinearElement section = null;
            double highest = 0.0;
            ArrayList line = new ArrayList();
            line.Add(new DPoint3d(5, 50, 0));
            line.Add(new DPoint3d(95, 50, 0));
            line.Add(new DPoint3d(95, 150, 0));
            list.GetProfile(ref section, ref highest, dir, "Ground", ref line);
            Assert.Equal(109.5, highest, 9);
            double x = 0.0;
            foreach (DTMDrapedLinearElementPoint point in section)
            {
                Assert.True(point.Coordinates.x > x || point.Coordinates.y > 50);
                Assert.Equal(100.0 + point.Coordinates.x / 10.0, point.Coordinates.z, 9);
                x = point.Coordinates.x;
            }
            Assert.Contains(new DPoint3d(95, 100, 109.5), section.Profile);

            list.GetSurfaceMetaDataByName("Ground").GetProfile(ref section, ref highest, dir, Points(300, 300, 0, 400, 400, 0));
            Assert.Null(section.Profile);
            Assert.Equal(0.0, highest);
            line.Clear();
            list.GetProfile(ref section, ref highest, dir, "Ground", ref line);
            Assert.Null(section);
        }

        [Fact]
        public void ContoursEveryIntervalAndMinorsClippedBySlope()
        {
            Surface s = Plane("Ground");
            string error = null;
            s.Triangulate(ref error, dir);
            ArrayList contours = new ArrayList();
            s.SetContourParameters(2.0, 5, false, false, 45.0);
            s.GetContours(ref contours, dir);
            Assert.Equal(4, contours.Count);
            for (int i = 0; i < 4; i++)
            {
                DPoint3d[] points = (DPoint3d[])contours[i];
                Assert.Equal(102.0 + 2 * i, points[0].z);
                Assert.All(points, p => Assert.Equal(20.0 + 20 * i, p.x, 9));
                Assert.Equal(100.0, Math.Abs(points[points.Length - 1].y - points[0].y), 9);
            }

            s.MinorsPerMajor = 4;
            s.SetContourParameters(1.0, 5, true, true, 1.0);
            s.GetContours(ref contours, dir);
            Assert.Single(contours);
            Assert.Equal(105.0, ((DPoint3d[])contours[0])[0].z);

            s.SetContourParameters(1.0, 5, false, true, 10.0);
            s.GetContours(ref contours, dir);
            Assert.Equal(9, contours.Count);
        }

        [Fact]
        public void TrianglesAndSurfaceElevationsAreReadAndATriangleDeleted()
        {
            Surface s = Plane("Ground");
            string error = null;
            ArrayList found = new ArrayList();
            s.GetTriangles(ref found, dir);
            Assert.Empty(found);
            s.Triangulate(ref error, dir);
            s.GetTriangles(ref found, dir);
            Assert.Equal(200, found.Count);
            Assert.Equal(3, ((DPoint3d[])found[0]).Length);
            s.GetSurfaceElevations(ref found, dir);
            Assert.Equal(121, found.Count);
            Assert.Single((DPoint3d[])found[0]);

            Assert.False(s.DeleteTriangle(ref error, dir, new DPoint3d(200, 200, 0)));
            Assert.True(s.DeleteTriangle(ref error, dir, new DPoint3d(55, 45, 0)));
            Assert.Equal(-99999, s.DrapeToGetElevation(dir, 55, 45));
            Assert.True(s.Save(dir));
            s.GetTriangles(ref found, dir);
            Assert.Equal(198, found.Count);
        }
    }
}
