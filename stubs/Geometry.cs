// Stand-in for the outside DTM library's geometry types, which cannot be had here: only the
// members that src/ and its callers use, each doing the plain work its name says.
using System;

namespace Bentley.Geometry
{
    public struct DPoint3d
    {
        public double x;
        public double y;
        public double z;

        public DPoint3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// Sets this point at fraction of the way from a to b.
        /// </summary>
        public void Interpolate(ref DPoint3d a, double fraction, ref DPoint3d b)
        {
            x = a.x + fraction * (b.x - a.x);
            y = a.y + fraction * (b.y - a.y);
            z = a.z + fraction * (b.z - a.z);
        }
    }

    public struct DRange3d
    {
        public DPoint3d low;
        public DPoint3d high;

        /// <summary>
        /// A range that holds no point has its low corner above its high corner.
        /// </summary>
        public bool IsNull()
        {
            return low.x > high.x;
        }
    }

    /// <summary>
    /// An affine transform: a 3 x 3 matrix, then a translation.
    /// </summary>
    public class DTransform3d
    {
        double[,] matrix;
        DPoint3d translation;

        public DTransform3d(double[,] matrix, DPoint3d translation)
        {
            this.matrix = matrix;
            this.translation = translation;
        }

        internal DPoint3d Multiply(DPoint3d p)
        {
            return new DPoint3d(
                matrix[0, 0] * p.x + matrix[0, 1] * p.y + matrix[0, 2] * p.z + translation.x,
                matrix[1, 0] * p.x + matrix[1, 1] * p.y + matrix[1, 2] * p.z + translation.y,
                matrix[2, 0] * p.x + matrix[2, 1] * p.y + matrix[2, 2] * p.z + translation.z);
        }
    }
}

namespace Bentley.Civil.Geometry.Linear
{
    using Bentley.Geometry;

    public class LineString3d
    {
        internal DPoint3d[] Points;

        public LineString3d(DPoint3d[] points)
        {
            Points = points;
        }
    }
}
