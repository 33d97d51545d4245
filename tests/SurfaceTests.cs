using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using Bentley.Civil.DTM;
using Bentley.Geometry;
using CyvaRex;
using Xunit;

namespace CyvaRex.Tests
{
    public class SurfaceTests : TestFolder
    {
        [Fact]
        public void FeaturesAddedAreReadBackWithAndWithoutIds()
        {
            Surface s = Add("Ground");
            long spot = long.Parse(s.AddSpotFeature(new DPoint3d(1, 1, 10), dir).ToString());
            s.AddSpotFeature(Points(2, 2, 11, 3, 3, 12), dir);
            long breakline = long.Parse(s.AddFeatureByPointString(Points(0, 0, 5, 9, 9, 6), DTMFeatureType.Breakline, dir).ToString());
            s.AddFeatureByPointString(Points(4, 4, 0, 6, 4, 0, 6, 6, 0), DTMFeatureType.Void, dir);
            s.AddFeatureByPointString(Points(5, 5, 0, 5.5, 5, 0, 5.5, 5.5, 0), DTMFeatureType.Island, dir);
            s.AddFeatureByPointString(Points(0, 0, 0, 9, 0, 0, 9, 9, 0, 0, 9, 0), DTMFeatureType.HullLine, dir);
            Assert.True(s.Save(dir));

            ArrayList found = new ArrayList();
            s.GetSpotFeatures(ref found, dir);
            Assert.Equal(2, found.Count);
            Assert.Equal(2, ((DPoint3d[])found[1]).Length);
            s.GetSpotFeaturesWithIds(ref found, dir, true);
            Assert.Equal(spot.ToString(), found[0]);
            Assert.Equal(new DPoint3d(1, 1, 10), ((DPoint3d[])found[1])[0]);
            s.GetBreaklines(ref found, dir);
            Assert.Equal(new DPoint3d(9, 9, 6), ((DPoint3d[])found[0])[1]);
            s.GetBreaklinesWithIds(ref found, dir, true);
            Assert.Equal(breakline.ToString(), found[0]);
            s.GetIslands(ref found, dir);
            Assert.Single(found);
            s.GetIslandsWithIds(ref found, dir, true);
            Assert.Equal(2, found.Count);
            s.GetInteriorBoundaries(ref found, dir);
            Assert.Equal(3, ((DPoint3d[])found[0]).Length);
            s.GetExteriorBoundaries(ref found, dir);
            Assert.Equal(4, ((DPoint3d[])found[0]).Length);

            ArrayList interior = new ArrayList();
            ArrayList exterior = new ArrayList();
            s.GetBoundaries(ref interior, ref exterior, dir);
            Assert.IsType<string>(interior[0]);
            Assert.Equal(4, ((DPoint3d[])exterior[1]).Length);
        }

        [Fact]
        public void DeletedFeatureIsGoneAndOnlySpotsAreFoundById()
        {
            Surface s = Add("Ground");
            long first = long.Parse(s.AddSpotFeature(new DPoint3d(1, 1, 10), dir).ToString());
            s.AddSpotFeature(new DPoint3d(2, 2, 11), dir);
            long breakline = long.Parse(s.AddFeatureByPointString(Points(0, 0, 5, 9, 9, 6), DTMFeatureType.Breakline, dir).ToString());
            s.Save(dir);

            ArrayList found = new ArrayList();
            Assert.True(s.GetSpotFeatureById(ref found, dir, first));
            Assert.Equal(new DPoint3d(1, 1, 10), ((DPoint3d[])found[0])[0]);
            Assert.False(s.GetSpotFeatureById(ref found, dir, breakline));
            Assert.Empty(found);

            Assert.True(s.DeleteFeatureById(dir, first));
            Assert.True(s.GeometryHasChanged);
            Assert.False(s.GetSpotFeatureById(ref found, dir, first));
            s.Save(dir);
            s.GetSpotFeatures(ref found, dir);
            Assert.Single(found);
        }

        [Fact]
        public void SpotElevationFileIsReadUntilABadLineAndDeleted()
        {
            Surface s = Add("Ground");
            File.WriteAllText(dir + s.Uid + ".spot", "1,2,3\n4,5,6\nbad\n7,8,9\n");
            ArrayList points = new ArrayList();
            s.GetSpotElevations(ref points, dir);
            Assert.Equal(2, points.Count);
            Assert.Equal(new DPoint3d(4, 5, 6), points[1]);

            s.DeleteSpotElevationFile(dir);
            Assert.False(File.Exists(dir + s.Uid + ".spot"));
            s.GetSpotElevations(ref points, dir);
            Assert.Empty(points);
        }

        [Fact]
        public void ViewMasksUseTheConstantsBits()
        {
            Surface s = Add("Ground");
            s.SetTrianglesAsDisplayed(1, true);
            s.SetContoursAsDisplayed(1, true);
            s.SetExteriorBoundariesAsDisplayed(1, true);
            s.SetBreaklinesAsDisplayed(1, true);
            s.SetSurfaceElevationsAsDisplayed(1, true);
            s.SetSpotElevationsAsDisplayed(1, true);
            s.SetCrossingSegmentsAsDisplayed(1, true);
            s.SetInteriorBoundariesAsDisplayed(1, true);
            s.SetIslandsAsDisplayed(1, true);
            s.SetSpotFeaturesAsDisplayed(4, true);
            s.SetContoursAsDisplayed(1, false);
            s.SetTrianglesAsDisplayed(5, true);
            Assert.Equal(SurfaceConstants.TRIANGLES_DISPLAYED | SurfaceConstants.EXTERIOR_BOUNDARIES_DISPLAYED
                | SurfaceConstants.BREAKLINES_DISPLAYED | SurfaceConstants.SURFACE_ELEVATIONS_DISPLAYED
                | SurfaceConstants.SPOT_ELEVATIONS_DISPLAYED | SurfaceConstants.CROSSING_SEGMENTS_DISPLAYED
                | SurfaceConstants.INTERIOR_BOUNDARIES_DISPLAYED | SurfaceConstants.ISLANDS_DISPLAYED, s.GetDisplayMask(1));
            Assert.Equal(SurfaceConstants.SPOT_FEATURES_DISPLAYED, s.GetDisplayMask(4));
            Assert.Equal(0, s.GetDisplayMask(5));

            s.SetSpotFeaturesAsAnnotated(2, true);
            s.SetExteriorBoundariesAsAnnotated(2, true);
            s.SetBreaklinesAsAnnotated(2, true);
            s.SetInteriorBoundariesAsAnnotated(2, true);
            s.SetIslandsAsAnnotated(3, true);
            Assert.Equal(SurfaceConstants.SPOT_FEATURES_ANNOTATED | SurfaceConstants.EXTERIOR_BOUNDARIES_ANNOTATED
                | SurfaceConstants.BREAKLINES_ANNOTATED | SurfaceConstants.INTERIOR_BOUNDARIES_ANNOTATED, s.GetAnnotationMask(2));
            Assert.Equal(SurfaceConstants.ISLANDS_ANNOTATED, s.GetAnnotationMask(3));
            Assert.Equal(0, s.GetAnnotationMask(0));
        }

        [Fact]
        public void LinesAreFormattedInEachPointOrderAndWritten()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Surface s = Add("Ground");
                DPoint3d point = new DPoint3d(1234.5, 2000, 10);
                string line = "unchanged";
                s.FormatLine(ref line, 7, point, 5);
                Assert.Equal("unchanged", line);
                s.FormatLine(ref line, 7, point, SurfaceConstants.POINT_ORDER_NEE);
                Assert.Equal("2,000.00 1,234.50 10.00", line);
                s.FormatLine(ref line, 7, point, SurfaceConstants.POINT_ORDER_ENE);
                Assert.Equal("1,234.50 2,000.00 10.00", line);
                s.FormatLine(ref line, 7, point, SurfaceConstants.POINT_ORDER_INEE);
                Assert.Equal("7 2,000.00 1,234.50 10.00", line);
                s.FormatLine(ref line, 7, point, SurfaceConstants.POINT_ORDER_IENE);
                Assert.Equal("7 1,234.50 2,000.00 10.00", line);

                StreamWriter stream = new StreamWriter(dir + "out.xyz");
                Assert.True(s.WriteLine(stream, line));
                stream.Close();
                Assert.Equal(line + Environment.NewLine, File.ReadAllText(dir + "out.xyz"));

                // A write that fails closes the stream and gives false.
                MemoryStream full = new MemoryStream(new byte[4]);
                StreamWriter failing = new StreamWriter(full);
                failing.AutoFlush = true;
                Assert.False(s.WriteLine(failing, line));
                Assert.False(full.CanWrite);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
