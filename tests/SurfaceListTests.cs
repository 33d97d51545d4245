using System;
using System.Collections;
using System.IO;
using Bentley.Geometry;
using CyvaRex;
using Xunit;

namespace CyvaRex.Tests
{
    public class SurfaceListTests : TestFolder
    {
        [Fact]
        public void SurfacesInAList()
        {
            Add("Ground");
            Add("base");

            Assert.Equal(2, list.GetSurfaceCount());
            Assert.Equal("Ground", list.GetActiveSurfaceName());
            Assert.True(list.IsThereAnActiveSurface());
            Assert.Equal("base", list.GetSurfaceMetaDataByIndex(0).Name);
            Assert.Null(list.GetSurfaceMetaDataByIndex(2));
            Assert.Equal("Ground", list.GetSurfaceReferenceByUID(1).Name);
            Assert.Equal(2, list.GetSurfaceMetaDataByName("base").Uid);
            Assert.True(list.DoesSurfaceNameExist("base"));
            Assert.False(list.DoesSurfaceNameExist("Base"));
            Assert.Null(list.GetSurfaceReferenceByName("none"));

            // A metadata copy does not reach the list; a reference does.
            list.GetSurfaceMetaDataByName("base").Description = "changed";
            Assert.Equal("base surface", list.GetSurfaceReferenceByName("base").Description);

            list.SetActiveSurfaceByName("base");
            Assert.Equal("base", list.GetActiveSurfaceReference().Name);
            Assert.False(list.GetSurfaceReferenceByName("Ground").SurfaceIsActive);
            list.SetActiveSurfaceByName("none");
            Assert.Equal("base", list.GetActiveSurfaceName());
            Assert.True(list.Changed());
        }

        [Fact]
        public void RenameCopyAndDeleteMoveTheFiles()
        {
            Surface ground = Add("Ground");
            Add("base");
            ground.AddSpotFeature(Points(0, 0, 1, 10, 0, 2, 0, 10, 3), dir);
            Assert.True(list.SaveSurfaceList(dir));

            Assert.False(list.RenameSurfaceByName(dir, "base", "taken", "Ground"));
            Assert.True(list.RenameSurfaceByName(dir, "Top", "renamed", "Ground"));
            Assert.True(File.Exists(dir + "Top.tind") && File.Exists(dir + "Top.tin"));
            Assert.False(File.Exists(dir + "Ground.tind") || File.Exists(dir + "Ground.tin"));

            Assert.False(list.CopySurfaceByName(dir, "base", "", "Top"));
            Assert.False(list.CopySurfaceByName(dir, "Copy", "", "none"));
            Assert.True(list.CopySurfaceByName(dir, "Copy", "a copy", "Top"));
            Surface copy = list.GetSurfaceReferenceByName("Copy");
            Assert.Equal(3, copy.Uid);
            Assert.False(copy.SurfaceIsActive);
            ArrayList spots = new ArrayList();
            copy.GetSpotFeatures(ref spots, dir);
            Assert.Single(spots);

            list.DeleteSurfaceByName(dir, "Copy", true);
            Assert.Equal(3, list.GetSurfaceCount());
            Assert.False(File.Exists(dir + "Copy.tin"));
            list.DeleteSurfaceByName(dir, "Top", false);
            Assert.False(list.DoesSurfaceNameExist("Top"));
            Assert.False(File.Exists(dir + "Top.tind") || File.Exists(dir + "Top.tin"));
        }

        [Fact]
        public void SavedSurfacesLoadSortedWithoutRegardToCase()
        {
            Surface ground = Add("Ground");
            Add("base");
            ground.AddSpotFeature(new DPoint3d(1, 2, 3), dir);
            Assert.True(list.Changed());
            Assert.True(list.SaveSurfaceList(dir));
            Assert.False(list.Changed());
            Assert.False(list.SaveSurface(dir, "none"));
            list.GetSurfaceReferenceByName("base").ContourInterval = 5.0;
            list.GetSurfaceReferenceByName("base").MetaDataHasChanged = true;
            Assert.True(list.SaveSurface(dir, "base"));

            SurfaceList loaded = new SurfaceList();
            Assert.True(loaded.LoadSurfaceList(dir));
            Assert.Equal(2, loaded.GetSurfaceCount());
            Assert.Equal("base", loaded.GetSurfaceReferenceByIndex(0).Name);
            Assert.Equal(5.0, loaded.GetSurfaceReferenceByIndex(0).ContourInterval);
            Surface reloaded = loaded.GetSurfaceReferenceByIndex(1);
            Assert.Equal("Ground", reloaded.Name);
            Assert.True(reloaded.SurfaceIsActive);
            Assert.Null(reloaded.GetDTM);
            Assert.False(loaded.Changed());
            ArrayList spots = new ArrayList();
            reloaded.GetSpotFeatures(ref spots, dir);
            Assert.Equal(new DPoint3d(1, 2, 3), ((DPoint3d[])spots[0])[0]);

            File.WriteAllText(dir + "broken.tind", "not xml");
            Assert.False(loaded.LoadSurfaceList(dir));

            // A failed write, of the model or of the settings, gives false and leaves the edits unsaved.
            Surface b = list.GetSurfaceReferenceByName("base");
            b.AddSpotFeature(new DPoint3d(4, 5, 6), dir);
            Directory.CreateDirectory(dir + "base.tin");
            Assert.False(list.SaveSurface(dir, "base"));
            Assert.True(b.GeometryHasChanged);
            Directory.Delete(dir + "base.tin");
            File.Delete(dir + "base.tind");
            File.CreateSymbolicLink(dir + "base.tind", "/dev/full");
            Assert.False(list.SaveSurface(dir, "base"));
            Assert.True(b.GeometryHasChanged && b.MetaDataHasChanged);
            File.Delete(dir + "base.tind");
            Assert.True(list.SaveSurface(dir, "base"));
            b.GetSpotFeatures(ref spots, dir);
            Assert.Single(spots);
        }

        [Fact]
        public void FeatureReferencesRoundTrip()
        {
            string value = "";
            list.EncodeSurfaceFeatureAndId(ref value, 2, (int)Surface.FeatureType.BreakLine, 57);
            Assert.Equal("2,2,57", value);
            Assert.True(list.IsSurfaceFeatureAndId(value));

            int surfaceId = 0, featureType = 0;
            long id = 0;
            list.ParseSurfaceFeatureAndId(ref surfaceId, ref featureType, ref id, value);
            Assert.Equal(2, surfaceId);
            Assert.Equal("Breakline", list.GetDescriptiveFeatureText(featureType));
            Assert.Equal(57, id);

            Assert.False(list.IsSurfaceFeatureAndId("2,1"));
            Assert.False(list.IsSurfaceFeatureAndId("2,x,57"));
            Assert.Throws<FormatException>(() => list.ParseSurfaceFeatureAndId(ref surfaceId, ref featureType, ref id, "2,x,57"));

            Assert.Equal("Random Spot", list.GetDescriptiveFeatureText(SurfaceConstants.DTM_GROUP_SPOT));
            Assert.Equal("Island", list.GetDescriptiveFeatureText(SurfaceConstants.DTM_ISLAND));
            Assert.Equal("Exterior Boundary", list.GetDescriptiveFeatureText(SurfaceConstants.DTM_EXTERIOR_BOUNDARY));
            Assert.Equal("Interior Boundary", list.GetDescriptiveFeatureText(SurfaceConstants.DTM_INTERIOR_BOUNDARY));
            Assert.Equal("", list.GetDescriptiveFeatureText(SurfaceConstants.DTM_CONTOUR));
        }
    }
}
