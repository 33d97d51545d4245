// Stand-in for the outside DTM library's triangulated model, which cannot be had here: only the
// members that src/ calls, doing the real work on the caller's data. NetTopologySuite does the
// geometry: the conforming Delaunay triangulation, the joining of contour pieces and the
// inside/outside tests. Contours are never smoothed; the point-to-line tolerance and the edge
// option are accepted and not applied. Its .tin file is the stand-in's own text format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Bentley.Geometry;
using Bentley.Civil.Geometry.Linear;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Linemerge;
using NetTopologySuite.Triangulate;
using Shape = NetTopologySuite.Geometries.Geometry;

namespace Bentley.Civil.DTM
{
    /// <summary>
    /// Features with ids and, once triangulated, triangles. Adding or deleting a feature drops
    /// the triangles until the next Triangulate.
    /// </summary>
    public class DTM
    {
        List<DTMFeature> features = new List<DTMFeature>();
        internal List<DPoint3d[]> Triangles = new List<DPoint3d[]>();
        long lastId = 0;
        double pointToPointTolerance = 0.0;
        double maxTriangleLength = 0.0;
        GeometryFactory factory = new GeometryFactory();

        public DTM()
        {
        }

        #region Features
        public DTMFeatureId AddSpotFeature(DPoint3d point)
        {
            return AddSpotFeature(new DPoint3d[] { point });
        }

        public DTMFeatureId AddSpotFeature(DPoint3d[] points)
        {
            return AddLinearFeature(points, DTMFeatureType.Spot);
        }

        public DTMFeatureId AddLinearFeature(DPoint3d[] points, DTMFeatureType featureType)
        {
            features.Add(DTMFeature.Create(++lastId, featureType, points));
            Triangles.Clear();
            return new DTMFeatureId(lastId);
        }

        /// <summary>
        /// A DTMSpot for a spot feature, a DTMFeature for a linear one, null for an unknown id.
        /// </summary>
        public DTMFeature GetFeatureById(DTMFeatureId id)
        {
            DTMFeature feature = features.Find(f => f.Id == id.Value);
            return feature == null ? null : DTMFeature.Create(feature.Id, feature.Type, feature.Points);
        }

        public void DeleteFeatureById(DTMFeatureId id)
        {
            features.RemoveAll(f => f.Id == id.Value);
            Triangles.Clear();
        }

        public void BrowseFeatures(FeaturesBrowsingCriteria criteria, DTMFeatureType featureType, FeaturesBrowsingDelegate browse, object oArg)
        {
            foreach (DTMFeature f in features.ToArray())
            {
                if (f.Type == featureType && !browse(new DTMFeatureInfo(new DTMFeatureId(f.Id)), (DPoint3d[])f.Points.Clone(), oArg))
                {
                    return;
                }
            }
        }

        public int FeaturesCount
        {
            get { return features.Count; }
        }

        public int BreakLinesCount
        {
            get { return Count(DTMFeatureType.Breakline); }
        }

        public int IslandsCount
        {
            get { return Count(DTMFeatureType.Island); }
        }

        public int VoidsCount
        {
            get { return Count(DTMFeatureType.Void); }
        }

        public int TrianglesCount
        {
            get { return Triangles.Count; }
        }

        int Count(DTMFeatureType featureType)
        {
            return features.FindAll(f => f.Type == featureType).Count;
        }

        /// <summary>
        /// The range of every feature point; null when there is none.
        /// </summary>
        public DRange3d Range3d
        {
            get
            {
                DRange3d range = new DRange3d();
                range.low = new DPoint3d(double.MaxValue, double.MaxValue, double.MaxValue);
                range.high = new DPoint3d(double.MinValue, double.MinValue, double.MinValue);
                foreach (DTMFeature f in features)
                {
                    foreach (DPoint3d p in f.Points)
                    {
                        range.low = new DPoint3d(Math.Min(range.low.x, p.x), Math.Min(range.low.y, p.y), Math.Min(range.low.z, p.z));
                        range.high = new DPoint3d(Math.Max(range.high.x, p.x), Math.Max(range.high.y, p.y), Math.Max(range.high.z, p.z));
                    }
                }
                return range;
            }
        }
        #endregion

        #region Whole model
        public DTM Clone()
        {
            DTM copy = new DTM();
            foreach (DTMFeature f in features)
            {
                copy.features.Add(DTMFeature.Create(f.Id, f.Type, f.Points));
            }
            foreach (DPoint3d[] t in Triangles)
            {
                copy.Triangles.Add((DPoint3d[])t.Clone());
            }
            copy.lastId = lastId;
            copy.pointToPointTolerance = pointToPointTolerance;
            copy.maxTriangleLength = maxTriangleLength;
            return copy;
        }

        public void Dispose()
        {
            features.Clear();
            Triangles.Clear();
        }

        /// <summary>
        /// Writes "F id type x y z ..." a feature and "T x y z x y z x y z" a triangle.
        /// </summary>
        public void Save(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                foreach (DTMFeature f in features)
                {
                    writer.WriteLine("F " + f.Id + " " + f.Type + Coordinates(f.Points));
                }
                foreach (DPoint3d[] t in Triangles)
                {
                    writer.WriteLine("T" + Coordinates(t));
                }
            }
        }

        static string Coordinates(DPoint3d[] points)
        {
            string text = "";
            foreach (DPoint3d p in points)
            {
                text += string.Format(CultureInfo.InvariantCulture, " {0:R} {1:R} {2:R}", p.x, p.y, p.z);
            }
            return text;
        }

        /// <summary>
        /// Reads a file written by Save; a missing or unreadable file throws.
        /// </summary>
        public static DTM Import(string fileName)
        {
            DTM dtm = new DTM();
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] fields = line.Split(' ');
                int first = fields[0] == "F" ? 3 : 1;
                if ((fields[0] != "F" && fields[0] != "T") || (fields.Length - first) % 3 != 0)
                {
                    throw new InvalidDataException("Not a surface model line: " + line);
                }
                DPoint3d[] points = new DPoint3d[(fields.Length - first) / 3];
                for (int i = 0; i < points.Length; i++)
                {
                    points[i] = new DPoint3d(Parse(fields[first + 3 * i]), Parse(fields[first + 3 * i + 1]), Parse(fields[first + 3 * i + 2]));
                }
                if (first == 1)
                {
                    dtm.Triangles.Add(points);
                    continue;
                }
                long id = long.Parse(fields[1], CultureInfo.InvariantCulture);
                dtm.features.Add(DTMFeature.Create(id, (DTMFeatureType)Enum.Parse(typeof(DTMFeatureType), fields[2]), points));
                dtm.lastId = Math.Max(dtm.lastId, id);
            }
            return dtm;
        }

        static double Parse(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public void Transform(DTransform3d transform)
        {
            foreach (DTMFeature f in features)
            {
                for (int i = 0; i < f.Points.Length; i++)
                {
                    f.Points[i] = transform.Multiply(f.Points[i]);
                }
            }
            foreach (DPoint3d[] t in Triangles)
            {
                for (int i = 0; i < t.Length; i++)
                {
                    t[i] = transform.Multiply(t[i]);
                }
            }
        }

        /// <summary>
        /// Adds a copy of each of the other model's features under ids of this model's own.
        /// </summary>
        public void Merge(DTM other)
        {
            foreach (DTMFeature f in other.features)
            {
                AddLinearFeature(f.Points, f.Type);
            }
        }
        #endregion

        #region Triangles
        public void SetTriangulationParameters(double pointToPoint, double pointToLine, DTMEdgeOption edgeOption, double maxTriangleLength)
        {
            pointToPointTolerance = pointToPoint;
            this.maxTriangleLength = maxTriangleLength;
        }

        /// <summary>
        /// A Delaunay triangulation of every feature's points, with the linear features kept as
        /// edges. Triangles outside the exterior boundaries, in voids (but not islands) and, with
        /// a maximum length, on the outer edge with a longer outside side are left out.
        /// </summary>
        public void Triangulate()
        {
            Triangles.Clear();
            List<Coordinate> sites = new List<Coordinate>();
            List<LineString> lines = new List<LineString>();
            HashSet<Coordinate> distinct = new HashSet<Coordinate>();
            foreach (DTMFeature f in features)
            {
                foreach (DPoint3d p in f.Points)
                {
                    sites.Add(new CoordinateZ(p.x, p.y, p.z));
                    distinct.Add(new Coordinate(p.x, p.y));
                }
                if (f.Type != DTMFeatureType.Spot && f.Points.Length > 1)
                {
                    lines.Add(Line(f));
                }
            }
            if (distinct.Count < 3)
            {
                throw new InvalidOperationException("At least three distinct points are needed to triangulate; the model has " + distinct.Count + ".");
            }

            ConformingDelaunayTriangulationBuilder builder = new ConformingDelaunayTriangulationBuilder();
            builder.SetSites(factory.CreateMultiPointFromCoords(sites.ToArray()));
            builder.Constraints = factory.CreateMultiLineString(lines.ToArray());
            builder.Tolerance = pointToPointTolerance;
            Shape triangles = builder.GetTriangles(factory);
            bool bounded = Count(DTMFeatureType.HullLine) > 0;
            for (int i = 0; i < triangles.NumGeometries; i++)
            {
                Shape triangle = triangles.GetGeometryN(i);
                Point centroid = triangle.Centroid;
                if ((bounded && !Inside(DTMFeatureType.HullLine, centroid)) || InVoid(centroid))
                {
                    continue;
                }
                DPoint3d[] corners = new DPoint3d[3];
                for (int k = 0; k < 3; k++)
                {
                    Coordinate c = triangle.Coordinates[k];
                    corners[k] = new DPoint3d(c.X, c.Y, distinct.Contains(new Coordinate(c.X, c.Y)) ? c.Z : ZAlongLines(lines, c));
                }
                Triangles.Add(corners);
            }

            bool dropped = maxTriangleLength > 0;
            while (dropped)
            {
                dropped = false;
                Dictionary<Tuple<double, double, double, double>, int> edges = EdgeCounts();
                for (int i = Triangles.Count - 1; i >= 0; i--)
                {
                    DPoint3d[] t = Triangles[i];
                    for (int k = 0; k < 3; k++)
                    {
                        DPoint3d a = t[k];
                        DPoint3d b = t[(k + 1) % 3];
                        if (edges[Edge(a, b)] == 1 && Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y)) > maxTriangleLength)
                        {
                            Triangles.RemoveAt(i);
                            dropped = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A linear feature as a line; a void, island or exterior boundary is closed.
        /// </summary>
        LineString Line(DTMFeature f)
        {
            List<Coordinate> coordinates = new List<Coordinate>();
            foreach (DPoint3d p in f.Points)
            {
                coordinates.Add(new CoordinateZ(p.x, p.y, p.z));
            }
            if (f.Type != DTMFeatureType.Breakline && !coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
            {
                coordinates.Add(coordinates[0].Copy());
            }
            return factory.CreateLineString(coordinates.ToArray());
        }

        /// <summary>
        /// The z of a point that the triangulation put on a line (its own z is NaN or another
        /// point's), interpolated along the nearest segment.
        /// </summary>
        static double ZAlongLines(List<LineString> lines, Coordinate c)
        {
            double best = double.MaxValue;
            double z = double.NaN;
            foreach (LineString line in lines)
            {
                for (int i = 0; i + 1 < line.NumPoints; i++)
                {
                    LineSegment segment = new LineSegment(line.GetCoordinateN(i), line.GetCoordinateN(i + 1));
                    double distance = segment.Distance(c);
                    if (distance < best)
                    {
                        double fraction = Math.Max(0.0, Math.Min(1.0, segment.ProjectionFactor(c)));
                        best = distance;
                        z = segment.P0.Z + fraction * (segment.P1.Z - segment.P0.Z);
                    }
                }
            }
            return z;
        }

        bool Inside(DTMFeatureType featureType, Point point)
        {
            foreach (DTMFeature f in features)
            {
                if (f.Type == featureType && factory.CreatePolygon(Line(f).Coordinates).Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        bool InVoid(Point point)
        {
            return Inside(DTMFeatureType.Void, point) && !Inside(DTMFeatureType.Island, point);
        }

        static Tuple<double, double, double, double> Edge(DPoint3d a, DPoint3d b)
        {
            if (a.x < b.x || (a.x == b.x && a.y < b.y))
            {
                return Tuple.Create(a.x, a.y, b.x, b.y);
            }
            return Tuple.Create(b.x, b.y, a.x, a.y);
        }

        /// <summary>
        /// Each triangle side, with the number of triangles that have it.
        /// </summary>
        Dictionary<Tuple<double, double, double, double>, int> EdgeCounts()
        {
            Dictionary<Tuple<double, double, double, double>, int> edges = new Dictionary<Tuple<double, double, double, double>, int>();
            foreach (DPoint3d[] t in Triangles)
            {
                for (int k = 0; k < 3; k++)
                {
                    Tuple<double, double, double, double> edge = Edge(t[k], t[(k + 1) % 3]);
                    int count;
                    edges.TryGetValue(edge, out count);
                    edges[edge] = count + 1;
                }
            }
            return edges;
        }

        /// <summary>
        /// True where p lies in the triangle or on one of its sides.
        /// </summary>
        internal static bool Contains(DPoint3d[] t, DPoint3d p)
        {
            double d = (t[1].y - t[2].y) * (t[0].x - t[2].x) + (t[2].x - t[1].x) * (t[0].y - t[2].y);
            double a = ((t[1].y - t[2].y) * (p.x - t[2].x) + (t[2].x - t[1].x) * (p.y - t[2].y)) / d;
            double b = ((t[2].y - t[0].y) * (p.x - t[2].x) + (t[0].x - t[2].x) * (p.y - t[2].y)) / d;
            return a >= -1e-9 && b >= -1e-9 && 1.0 - a - b >= -1e-9;
        }

        public DTMDrapedPoint DrapePoint(DPoint3d point)
        {
            if (InVoid(factory.CreatePoint(new Coordinate(point.x, point.y))))
            {
                return new DTMDrapedPoint(DTMDrapedPointCode.Void, point, 0.0);
            }
            DPoint3d[] t = Triangles.Find(triangle => Contains(triangle, point));
            if (t == null)
            {
                return new DTMDrapedPoint(DTMDrapedPointCode.External, point, 0.0);
            }
            // The normal of the triangle's plane gives both its z at the point and its grade.
            double nx = (t[1].y - t[0].y) * (t[2].z - t[0].z) - (t[1].z - t[0].z) * (t[2].y - t[0].y);
            double ny = (t[1].z - t[0].z) * (t[2].x - t[0].x) - (t[1].x - t[0].x) * (t[2].z - t[0].z);
            double nz = (t[1].x - t[0].x) * (t[2].y - t[0].y) - (t[1].y - t[0].y) * (t[2].x - t[0].x);
            double z = t[0].z - (nx * (point.x - t[0].x) + ny * (point.y - t[0].y)) / nz;
            return new DTMDrapedPoint(DTMDrapedPointCode.Triangle, new DPoint3d(point.x, point.y, z), Math.Sqrt(nx * nx + ny * ny) / Math.Abs(nz) * 100.0);
        }

        public void BrowseTriangles(TrianglesBrowsingCriteria criteria, DynamicFeaturesBrowsingDelegate browse, object oArg)
        {
            foreach (DPoint3d[] t in Triangles.ToArray())
            {
                if (!browse(DTMDynamicFeatureType.Triangle, (DPoint3d[])t.Clone(), oArg))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// With SurfaceElevations, each triangulated point once, as a one-point array.
        /// </summary>
        public void BrowseDynamicFeatures(DynamicFeaturesBrowsingCriteria criteria, DTMDynamicFeatureType featureType, DynamicFeaturesBrowsingDelegate browse, object oArg)
        {
            HashSet<DPoint3d> seen = new HashSet<DPoint3d>();
            foreach (DPoint3d[] t in Triangles.ToArray())
            {
                foreach (DPoint3d p in t)
                {
                    if (featureType == DTMDynamicFeatureType.SurfaceElevations && seen.Add(p) && !browse(featureType, new DPoint3d[] { p }, oArg))
                    {
                        return;
                    }
                }
            }
        }

        public DTMTinEditor GetTinEditor()
        {
            return new DTMTinEditor(this);
        }

        /// <summary>
        /// The line's vertices and its crossings of triangle sides, in order along the line,
        /// each with the surface's z; what is off the surface is left out.
        /// </summary>
        public DTMDrapedLinearElement DrapeLinearElement(LineString3d line, double tolerance)
        {
            System.Collections.ArrayList draped = new System.Collections.ArrayList();
            ICollection<Tuple<double, double, double, double>> edges = EdgeCounts().Keys;
            for (int i = 0; i + 1 < line.Points.Length; i++)
            {
                DPoint3d p = line.Points[i];
                DPoint3d q = line.Points[i + 1];
                List<double> fractions = new List<double>();
                fractions.Add(0.0);
                fractions.Add(1.0);
                foreach (Tuple<double, double, double, double> e in edges)
                {
                    double fraction = Crossing(p, q, new DPoint3d(e.Item1, e.Item2, 0.0), new DPoint3d(e.Item3, e.Item4, 0.0));
                    if (!double.IsNaN(fraction))
                    {
                        fractions.Add(fraction);
                    }
                }
                fractions.Sort();
                for (int k = 0; k < fractions.Count; k++)
                {
                    // A later segment's start is the end of the one before.
                    if ((k == 0 && i > 0) || (k > 0 && fractions[k] == fractions[k - 1]))
                    {
                        continue;
                    }
                    DPoint3d at = new DPoint3d(0.0, 0.0, 0.0);
                    at.Interpolate(ref p, fractions[k], ref q);
                    DTMDrapedPoint point = DrapePoint(at);
                    if (point.Code == DTMDrapedPointCode.Triangle)
                    {
                        draped.Add(new DTMDrapedLinearElementPoint(point.Coordinates));
                    }
                }
            }
            return new DTMDrapedLinearElement(draped);
        }

        /// <summary>
        /// The fraction along p to q where it crosses a to b, or NaN where they do not cross.
        /// </summary>
        static double Crossing(DPoint3d p, DPoint3d q, DPoint3d a, DPoint3d b)
        {
            double d = (q.x - p.x) * (b.y - a.y) - (q.y - p.y) * (b.x - a.x);
            if (d == 0.0)
            {
                return double.NaN;
            }
            double t = ((a.x - p.x) * (b.y - a.y) - (a.y - p.y) * (b.x - a.x)) / d;
            double s = ((a.x - p.x) * (q.y - p.y) - (a.y - p.y) * (q.x - p.x)) / d;
            return t >= 0.0 && t <= 1.0 && s >= 0.0 && s <= 1.0 ? t : double.NaN;
        }

        /// <summary>
        /// For each multiple of the interval strictly between the lowest and highest triangle
        /// corners, the contour lines at that elevation, passed with a point at that elevation.
        /// </summary>
        public void BrowseContours(ContoursBrowsingCriteria criteria, ContoursBrowsingDelegate browse, object oArg)
        {
            if (criteria.Interval <= 0.0)
            {
                throw new ArgumentException("The contour interval must be above 0.");
            }
            double low = double.MaxValue;
            double high = double.MinValue;
            foreach (DPoint3d[] t in Triangles)
            {
                foreach (DPoint3d p in t)
                {
                    low = Math.Min(low, p.z);
                    high = Math.Max(high, p.z);
                }
            }
            for (double k = Math.Floor(low / criteria.Interval) + 1; k * criteria.Interval < high; k++)
            {
                double level = k * criteria.Interval;
                LineMerger merger = new LineMerger();
                foreach (DPoint3d[] t in Triangles)
                {
                    // A corner at the level counts as above it, so a contour along a side is
                    // drawn by one triangle only, and both triangles of a side cut it alike.
                    List<Coordinate> cut = new List<Coordinate>();
                    for (int i = 0; i < 3; i++)
                    {
                        DPoint3d a = t[i];
                        DPoint3d b = t[(i + 1) % 3];
                        if ((a.z >= level) != (b.z >= level))
                        {
                            DPoint3d below = a.z < level ? a : b;
                            DPoint3d above = a.z < level ? b : a;
                            double fraction = above.z == level ? 1.0 : (level - below.z) / (above.z - below.z);
                            cut.Add(fraction == 1.0 ? new Coordinate(above.x, above.y) : new Coordinate(below.x + fraction * (above.x - below.x), below.y + fraction * (above.y - below.y)));
                        }
                    }
                    if (cut.Count == 2 && !cut[0].Equals2D(cut[1]))
                    {
                        merger.Add(factory.CreateLineString(cut.ToArray()));
                    }
                }
                foreach (Shape merged in merger.GetMergedLineStrings())
                {
                    DPoint3d[] points = new DPoint3d[merged.NumPoints];
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new DPoint3d(merged.Coordinates[i].X, merged.Coordinates[i].Y, level);
                    }
                    if (!browse(points, new DPoint3d(0.0, 0.0, level), oArg))
                    {
                        return;
                    }
                }
            }
        }
        #endregion

        #region Edits of the whole model
        /// <summary>
        /// One crossing for each point where two features of the criteria's types cross.
        /// </summary>
        public void BrowseCrossingFeatures(CrossingFeaturesBrowsingCriteria criteria, CrossingFeaturesBrowsingDelegate browse, object oArg)
        {
            List<DTMFeature> lines = features.FindAll(f => Array.IndexOf(criteria.FeatureList, f.Type) >= 0);
            for (int i = 0; i < lines.Count; i++)
            {
                for (int j = i + 1; j < lines.Count; j++)
                {
                    List<DPoint3d> found = new List<DPoint3d>();
                    DPoint3d[] first = lines[i].Points;
                    DPoint3d[] second = lines[j].Points;
                    for (int m = 0; m + 1 < first.Length; m++)
                    {
                        for (int n = 0; n + 1 < second.Length; n++)
                        {
                            double fraction = Crossing(first[m], first[m + 1], second[n], second[n + 1]);
                            if (double.IsNaN(fraction))
                            {
                                continue;
                            }
                            DPoint3d at = new DPoint3d(0.0, 0.0, 0.0);
                            at.Interpolate(ref first[m], fraction, ref first[m + 1]);
                            if (!found.Exists(p => p.x == at.x && p.y == at.y))
                            {
                                found.Add(at);
                                if (!browse(new DtmCrossingFeatureError(at), oArg))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Thins the spot features of one point: they are grouped in square tiles, a tile of
        /// more than MaxTilePoints split in four at most MaxTileDivide times; in each tile the
        /// spots within ZTolerance of the least-squares plane through its spots are dropped,
        /// but the spot nearest each corner of the tile stays.
        /// </summary>
        public FilterResult TileFilterSinglePointGroupSpots(TileFilterCriteria criteria)
        {
            List<DTMFeature> spots = features.FindAll(f => f.Type == DTMFeatureType.Spot && f.Points.Length == 1);
            List<DTMFeature> dropped = new List<DTMFeature>();
            if (spots.Count > 0)
            {
                double minX = double.MaxValue;
                double minY = double.MaxValue;
                foreach (DTMFeature s in spots)
                {
                    minX = Math.Min(minX, s.Points[0].x);
                    minY = Math.Min(minY, s.Points[0].y);
                }
                Dictionary<Tuple<double, double>, List<DTMFeature>> tiles = new Dictionary<Tuple<double, double>, List<DTMFeature>>();
                foreach (DTMFeature s in spots)
                {
                    Tuple<double, double> corner = Tuple.Create(
                        minX + Math.Floor((s.Points[0].x - minX) / criteria.TileLength) * criteria.TileLength,
                        minY + Math.Floor((s.Points[0].y - minY) / criteria.TileLength) * criteria.TileLength);
                    if (!tiles.ContainsKey(corner))
                    {
                        tiles[corner] = new List<DTMFeature>();
                    }
                    tiles[corner].Add(s);
                }
                foreach (KeyValuePair<Tuple<double, double>, List<DTMFeature>> tile in tiles)
                {
                    FilterTile(tile.Key.Item1, tile.Key.Item2, criteria.TileLength, tile.Value, 0, criteria, dropped);
                }
            }
            features.RemoveAll(f => dropped.Contains(f));
            Triangles.Clear();
            return new FilterResult(spots.Count, spots.Count - dropped.Count);
        }

        static void FilterTile(double x0, double y0, double length, List<DTMFeature> spots, int divisions, TileFilterCriteria criteria, List<DTMFeature> dropped)
        {
            double half = length / 2.0;
            if (spots.Count > criteria.MaxTilePoints && divisions < criteria.MaxTileDivide)
            {
                for (int q = 0; q < 4; q++)
                {
                    bool right = q % 2 == 1;
                    bool top = q / 2 == 1;
                    List<DTMFeature> quarter = spots.FindAll(s => (s.Points[0].x >= x0 + half) == right && (s.Points[0].y >= y0 + half) == top);
                    FilterTile(right ? x0 + half : x0, top ? y0 + half : y0, half, quarter, divisions + 1, criteria, dropped);
                }
                return;
            }

            // The least-squares plane z = zMean + a (x - xMean) + b (y - yMean).
            double xMean = 0.0, yMean = 0.0, zMean = 0.0;
            foreach (DTMFeature s in spots)
            {
                xMean += s.Points[0].x / spots.Count;
                yMean += s.Points[0].y / spots.Count;
                zMean += s.Points[0].z / spots.Count;
            }
            double sxx = 0.0, sxy = 0.0, syy = 0.0, sxz = 0.0, syz = 0.0;
            foreach (DTMFeature s in spots)
            {
                double dx = s.Points[0].x - xMean;
                double dy = s.Points[0].y - yMean;
                double dz = s.Points[0].z - zMean;
                sxx += dx * dx;
                sxy += dx * dy;
                syy += dy * dy;
                sxz += dx * dz;
                syz += dy * dz;
            }
            double det = sxx * syy - sxy * sxy;
            if (det <= 1e-12 * (sxx + syy) * (sxx + syy))
            {
                return;  // No plane through spots on one line: all stay.
            }
            double a = (sxz * syy - syz * sxy) / det;
            double b = (syz * sxx - sxz * sxy) / det;

            List<DTMFeature> corners = new List<DTMFeature>();
            for (int c = 0; c < 4; c++)
            {
                double cx = x0 + (c % 2) * length;
                double cy = y0 + (c / 2) * length;
                DTMFeature nearest = null;
                double best = double.MaxValue;
                foreach (DTMFeature s in spots)
                {
                    double distance = (s.Points[0].x - cx) * (s.Points[0].x - cx) + (s.Points[0].y - cy) * (s.Points[0].y - cy);
                    if (distance < best)
                    {
                        best = distance;
                        nearest = s;
                    }
                }
                corners.Add(nearest);
            }
            foreach (DTMFeature s in spots)
            {
                double planeZ = zMean + a * (s.Points[0].x - xMean) + b * (s.Points[0].y - yMean);
                if (!corners.Contains(s) && Math.Abs(s.Points[0].z - planeZ) <= criteria.ZTolerance)
                {
                    dropped.Add(s);
                }
            }
        }
        #endregion
    }
}
