// Stand-in for the outside DTM library's small types (criteria, delegates, results and enums),
// which cannot be had here: only the members that src/ uses. DTM.cs holds the model itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Bentley.Geometry;

namespace Bentley.Civil.DTM
{
    public enum DTMFeatureType { Spot, Breakline, Void, Island, HullLine }

    public enum DTMDynamicFeatureType { Triangle, SurfaceElevations }

    public enum DTMEdgeOption { Both }

    public enum DTMContourSmoothingMethod { None, PolynomialFitting }

    public enum DTMDrapedPointCode { External, Void, Triangle }

    public delegate bool FeaturesBrowsingDelegate(DTMFeatureInfo featureInfo, DPoint3d[] points, object oArg);

    public delegate bool DynamicFeaturesBrowsingDelegate(DTMDynamicFeatureType featureType, DPoint3d[] points, object oArg);

    public delegate bool ContoursBrowsingDelegate(DPoint3d[] points, DPoint3d direction, object oArg);

    public delegate bool CrossingFeaturesBrowsingDelegate(DtmCrossingFeatureError crossError, object oArg);

    public class FeaturesBrowsingCriteria
    {
    }

    public class TrianglesBrowsingCriteria
    {
    }

    public class DynamicFeaturesBrowsingCriteria
    {
    }

    public class ContoursBrowsingCriteria
    {
        internal double Interval;

        public ContoursBrowsingCriteria(double interval)
        {
            Interval = interval;
        }

        /// <summary>
        /// Accepted and not applied: the stand-in's contours are never smoothed.
        /// </summary>
        public DTMContourSmoothingMethod SmoothingOption { get; set; }
    }

    public class CrossingFeaturesBrowsingCriteria
    {
        public DTMFeatureType[] FeatureList { get; set; }
    }

    public class TileFilterCriteria
    {
        public int MaxTileDivide { get; set; }
        public int MaxTilePoints { get; set; }
        public double TileLength { get; set; }
        public double ZTolerance { get; set; }
    }

    public class FilterResult
    {
        internal FilterResult(int before, int after)
        {
            NumPointsBefore = before;
            NumPointsAfter = after;
        }

        public int NumPointsBefore { get; private set; }
        public int NumPointsAfter { get; private set; }
    }

    public struct DTMFeatureId
    {
        internal long Value;

        internal DTMFeatureId(long value)
        {
            Value = value;
        }

        public static DTMFeatureId FromString(string text)
        {
            return new DTMFeatureId(long.Parse(text, CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class DTMFeatureInfo
    {
        internal DTMFeatureInfo(DTMFeatureId id)
        {
            DtmFeatureId = id;
        }

        public DTMFeatureId DtmFeatureId { get; private set; }
    }

    /// <summary>
    /// One feature of the model: its id, its type and its points.
    /// </summary>
    public class DTMFeature
    {
        internal long Id;
        internal DTMFeatureType Type;
        internal DPoint3d[] Points;

        internal static DTMFeature Create(long id, DTMFeatureType type, DPoint3d[] points)
        {
            DTMFeature feature = type == DTMFeatureType.Spot ? new DTMSpot() : new DTMFeature();
            feature.Id = id;
            feature.Type = type;
            feature.Points = (DPoint3d[])points.Clone();
            return feature;
        }
    }

    public class DTMSpot : DTMFeature
    {
        public DPoint3d[] GetPoints()
        {
            return (DPoint3d[])Points.Clone();
        }
    }

    public class DTMDrapedPoint
    {
        internal DTMDrapedPoint(DTMDrapedPointCode code, DPoint3d coordinates, double slope)
        {
            Code = code;
            Coordinates = coordinates;
            Slope = slope;
        }

        public DTMDrapedPointCode Code { get; private set; }
        public DPoint3d Coordinates { get; private set; }

        /// <summary>
        /// The grade of the triangle under the point, in percent.
        /// </summary>
        public double Slope { get; private set; }
    }

    public class DTMDrapedLinearElementPoint
    {
        internal DTMDrapedLinearElementPoint(DPoint3d coordinates)
        {
            Coordinates = coordinates;
        }

        public DPoint3d Coordinates { get; private set; }
    }

    public class DTMDrapedLinearElement
    {
        ArrayList points;

        internal DTMDrapedLinearElement(ArrayList points)
        {
            this.points = points;
        }

        /// <summary>
        /// The draped points' coordinates in order along the line, or null when nothing draped.
        /// </summary>
        public DPoint3d[] Profile
        {
            get
            {
                if (points.Count == 0)
                {
                    return null;
                }
                DPoint3d[] profile = new DPoint3d[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    profile[i] = ((DTMDrapedLinearElementPoint)points[i]).Coordinates;
                }
                return profile;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return points.GetEnumerator();
        }
    }

    /// <summary>
    /// One point where two features cross.
    /// </summary>
    public class DtmCrossingFeatureError
    {
        internal DtmCrossingFeatureError(DPoint3d point)
        {
            IntersectionPoint = point;
        }

        public DPoint3d IntersectionPoint { get; private set; }
    }

    public class DTMTinEditor
    {
        DTM dtm;
        List<DPoint3d[]> selected = new List<DPoint3d[]>();

        internal DTMTinEditor(DTM dtm)
        {
            this.dtm = dtm;
        }

        /// <summary>
        /// Picks the triangle under point, or both triangles where it lies on their shared side;
        /// false when there is none.
        /// </summary>
        public bool Select(DTMDynamicFeatureType featureType, DPoint3d point)
        {
            selected = dtm.Triangles.FindAll(t => featureType == DTMDynamicFeatureType.Triangle && DTM.Contains(t, point));
            return selected.Count > 0;
        }

        public bool Delete()
        {
            dtm.Triangles.RemoveAll(t => selected.Contains(t));
            return selected.Count > 0;
        }
    }
}
