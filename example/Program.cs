/*
 * Runs the surface library end to end on one folder: it creates surfaces in memory, gives one of
 * them four spot points and a breakline, writes the list to the folder, then reads it into a fresh
 * list and queries that copy. The same folder path goes into every feature, save, load and query
 * call, so it must exist and end in a separator before the first of them.
 */
using System;
using System.Collections;
using System.IO;
using Bentley.Civil.DTM;
using Bentley.Geometry;
using CyvaRex;

namespace CyvaRex.Example
{
    /// <summary>
    /// Builds two surfaces in a folder (the argument, or a new temporary one), saves them, reads
    /// the folder back, and triangulates one.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Without an argument, a GUID in "N" form (32 hex digits, no hyphens) gives each run
            // its own folder under the temporary path.
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "cyvarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The library joins a folder and a file name by plain concatenation.
            folder = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            SurfaceList surfaces = new SurfaceList();
            surfaces.AddSurface("Ground", "existing ground", "green", 0f, SurfaceConstants.EXISTING_SURFACE_TYPE,
                SurfaceConstants.DEFAULT_PT_TO_PT_TOLERANCE, SurfaceConstants.DEFAULT_PT_TO_LINE_TOLERANCE,
                DTMEdgeOption.Both, 1.0, 5, false, false, 45.0, true);
            surfaces.AddSurface("base", "proposed base", "grey", 0f, SurfaceConstants.PROPOSED_SURFACE_TYPE,
                SurfaceConstants.DEFAULT_PT_TO_PT_TOLERANCE, SurfaceConstants.DEFAULT_PT_TO_LINE_TOLERANCE,
                DTMEdgeOption.Both, 1.0, 5, false, false, 45.0, true);

            Surface ground = surfaces.GetSurfaceReferenceByName("Ground");
            // The four spots are the corners of a 100 by 100 square, at z 100 where x is 0 and z
            // 110 where x is 100. The breakline joins the midpoints of two opposite sides at z
            // 105.
            ground.AddSpotFeature(new DPoint3d(0, 0, 100), folder);
            ground.AddSpotFeature(new DPoint3d(100, 0, 110), folder);
            ground.AddSpotFeature(new DPoint3d(100, 100, 110), folder);
            ground.AddSpotFeature(new DPoint3d(0, 100, 100), folder);
            ground.AddFeatureByPointString(new DPoint3d[] { new DPoint3d(50, 0, 105), new DPoint3d(50, 100, 105) },
                DTMFeatureType.Breakline, folder);
            surfaces.SaveSurfaceList(folder);
            Console.WriteLine("Saved {0} surfaces in {1}", surfaces.GetSurfaceCount(), folder);

            SurfaceList loaded = new SurfaceList();
            loaded.LoadSurfaceList(folder);
            ArrayList spots = new ArrayList();
            ArrayList breaklines = new ArrayList();
            // The same two lists are passed for every surface.
            for (int i = 0; i < loaded.GetSurfaceCount(); i++)
            {
                Surface surface = loaded.GetSurfaceReferenceByIndex(i);
                surface.GetSpotFeatures(ref spots, folder);
                surface.GetBreaklines(ref breaklines, folder);
                Console.WriteLine("{0}: {1} spots, {2} breaklines", surface.Name, spots.Count, breaklines.Count);
            }

            Surface loadedGround = loaded.GetSurfaceReferenceByName("Ground");
            string error = "";
            loadedGround.Triangulate(ref error, folder);
            // Every point added lies on the plane z = 100 + x / 10, so planar interpolation at x
            // 25 gives 102.5.
            Console.WriteLine("Ground: {0} triangles; elevation at (25, 50): {1}", loadedGround.TriangleCount,
                loaded.GetElevationFromSurface(folder, "Ground", 25, 50));
            ArrayList contours = new ArrayList();
            loadedGround.GetContours(ref contours, folder);
            Console.WriteLine("Ground: {0} contours, one every {1}", contours.Count, loadedGround.ContourInterval);
        }
    }
}
