/*
 * Tests whole-surface operations by building surfaces in the test folder, running crossing
 * detection, transform, thinning and merge, then checking the results by sampling elevations and
 * counting features. Each operation is first called with the surface name "none" and is expected
 * to return false, then called with real names and expected to succeed.
 */
using System;
using System.Collections;
using Bentley.Civil.DTM;
using Bentley.Geometry;
using CyvaRex;
using Xunit;

namespace CyvaRex.Tests
{
    public class WholeSurfaceTests : TestFolder
    {
        [Fact]
        public void CrossingBreaklinesAreFoundWhereTheyCross()
        {
            Surface s = Add("Ground");
            // The two breaklines cross at (50,50). The first rises from 10 to 20 along its length,
            // so its elevation at that midpoint is 15.
            s.AddFeatureByPointString(Points(0, 0, 10, 100, 100, 20), DTMFeatureType.Breakline, dir);
            s.AddFeatureByPointString(Points(0, 100, 0, 100, 0, 0), DTMFeatureType.Breakline, dir);
            // This void also cuts the first breakline, at (30,30). Only one crossing is asserted,
            // so crossings with the void are not reported.
            s.AddFeatureByPointString(Points(0, 60, 0, 60, 0, 0), DTMFeatureType.Void, dir);
            ArrayList crossings = new ArrayList();
            s.GetCrossingFeatures(ref crossings, dir);
            Assert.Single(crossings);
            Assert.Equal(new DPoint3d(50, 50, 15), ((DtmCrossingFeatureError)crossings[0]).IntersectionPoint);

            Surface apart = Add("Apart");
            apart.AddFeatureByPointString(Points(0, 0, 0, 100, 0, 0), DTMFeatureType.Breakline, dir);
            apart.AddFeatureByPointString(Points(0, 10, 0, 100, 10, 0), DTMFeatureType.Breakline, dir);
            // The same list is passed again and must come back empty, so results from the earlier
            // call do not remain in it.
            apart.GetCrossingFeatures(ref crossings, dir);
            Assert.Empty(crossings);
        }

        [Fact]
        public void TransformMovesTheSurfaceIntoAnother()
        {
            Plane("Ground");
            Add("Moved");
            string error = null;
            // Ground is triangulated before it is transformed.
            list.GetSurfaceReferenceByName("Ground").Triangulate(ref error, dir);
            // An identity rotation with a translation of (1000, 2000, 10).
            DTransform3d shift = new DTransform3d(new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }, new DPoint3d(1000, 2000, 10));

            Assert.False(list.Transform(ref error, "Ground", "none", dir, shift));
            Assert.True(list.Transform(ref error, "Ground", "Moved", dir, shift));
            // (55,45) shifts to (1055,2045), and 105.5 plus 10 gives 115.5.
            Assert.Equal(115.5, list.GetElevationFromSurface(dir, "Moved", 1055, 2045), 9);
            // Ground keeps its old elevation after the transform.
            Assert.Equal(105.5, list.GetElevationFromSurface(dir, "Ground", 55, 45), 9);
        }

        [Fact]
        public void ThinDropsSpotsOnThePlaneAndKeepsOthers()
        {
            Surface ground = Plane("Ground");
            ground.AddSpotFeature(new DPoint3d(25, 25, 107.5), dir);
            Add("Thin");
            string error = null;
            int before = 0, after = 0;
            Assert.False(list.Thin(ref error, ref before, ref after, "none", "Thin", 0.01, 2, 100, 50, dir, true));
            Assert.True(list.Thin(ref error, ref before, ref after, "Ground", "Thin", 0.01, 2, 100, 50, dir, true));
            Assert.Equal(122, before);
            // After thinning, between 4 and 121 spots remain, so at least one of the 122 is
            // dropped.
            Assert.InRange(after, 4, 121);

            ArrayList spots = new ArrayList();
            list.GetSurfaceReferenceByName("Thin").GetSpotFeatures(ref spots, dir);
            Assert.Equal(after, spots.Count);
            Assert.Contains(spots.ToArray(), p => ((DPoint3d[])p)[0].Equals(new DPoint3d(25, 25, 107.5)));
            Assert.Equal(105.5, list.GetElevationFromSurface(dir, "Thin", 55, 45), 9);
            ground.GetSpotFeatures(ref spots, dir);
            // Thinning leaves all 122 spots on the source surface.
            Assert.Equal(122, spots.Count);

            // Tiles of more than 10 spots are split, and each smaller tile keeps its corners.
            int split = 0;
            Assert.True(list.Thin(ref error, ref before, ref split, "Ground", "Thin", 0.01, 2, 10, 50, dir, false));
            Assert.True(split > after);
        }

        [Fact]
        public void MergeJoinsTwoSurfacesIntoAThird()
        {
            Plane("West");
            Plane("East", 100, 0);
            Add("Both");
            string error = null;
            Assert.False(list.Merge(ref error, "West", "none", "Both", dir));
            Assert.True(list.Merge(ref error, "West", "East", "Both", dir));
            Surface both = list.GetSurfaceReferenceByName("Both");
            // The merged surface must be triangulated before its elevations can be sampled.
            Assert.True(both.Triangulate(ref error, dir));
            Assert.Equal(105.0, list.GetElevationFromSurface(dir, "Both", 50, 50), 9);
            Assert.Equal(115.0, list.GetElevationFromSurface(dir, "Both", 150, 50), 9);
            // 242 is 2 × 121, so every random feature from both plane surfaces is kept.
            Assert.Equal(242, both.FeatureRandomCount);
        }
    }
}
