/*
 * Shared constants for TIN surfaces: surface type codes, edge removal options, file extensions,
 * import column orders, export point types, display and annotate bit flags, null elevation values,
 * DTM feature codes and matching tolerances. Most integer codes have a text constant beside them
 * with the matching label, but nothing here maps one to the other, so callers must keep each pair
 * in step.
 */
using System;

namespace CyvaRex
{
    public class SurfaceConstants
    {
        #region TINSurface.
        /// <summary>
        /// Defines the surface type
        /// </summary>
        public const Int32 EXISTING_SURFACE_TYPE = 1;
        public const Int32 PROPOSED_SURFACE_TYPE = 2;
        /// <summary>
        /// The default is an alias, not its own value: it resolves to 2 and follows any change to
        /// the proposed code.
        /// </summary>
        public const Int32 DEFAULT_SURFACE_TYPE = SurfaceConstants.PROPOSED_SURFACE_TYPE;
        public const string PROPOSED_SURFACE_TEXT = "Proposed";
        public const string EXISTING_SURFACE_TEXT = "Existing";

        /// <summary>
        /// Defines the removal option selected when sharing an external boundary.
        /// </summary>
        public const Int32 DEFAULT_EDGE_METHOD = SurfaceConstants.NO_REMOVE_EDGE_METHOD;
        /// <summary>
        /// DEFAULT_EDGE_METHOD above refers to this constant before its declaration; C# allows that
        /// for constants in the same class, so the default resolves to 1.
        /// </summary>
        public const Int32 NO_REMOVE_EDGE_METHOD = 1;
        public const Int32 REMOVE_SLIVERS_EDGE_METHOD = 2;
        public const Int32 REMOVE_MAX_SIDE_EDGE_METHOD = 3;
        /// <summary>
        /// These labels line up with codes 1, 2 and 3 by name only.
        /// </summary>
        public const string STR_NO_REMOVE_EDGE_METHOD = "Don't Remove";
        public const string STR_REMOVE_SLIVERS_EDGE_METHOD = "Remove Slivers";
        public const string STR_REMOVE_MAX_SIDE_EDGE_METHOD = "Remove Max Side";

        /// <summary>
        /// Defines the file extensions
        /// </summary>
        public const string SURFACE_META_DATA_FILE_EXT = ".tind";  // XML format
        /// <summary>
        /// Each extension includes its leading dot, so it can be appended to a base name as is.
        /// </summary>
        public const string SURFACE_DTM_DATA_FILE_EXT = ".tin"; //Internal format
        public const string SURFACE_SPOT_DATA_FILE_EXT = ".spot"; //Text file with spot points         
        #endregion
        #region XYZ File Import.
        /// <summary>
        /// Defines the import file contents
        /// </summary>
        public const int POINT_ORDER_NEE = 1;
        /// <summary>
        /// The order codes run 1 to 4, and each label below spells out the column sequence that its
        /// code stands for.
        /// </summary>
        public const int POINT_ORDER_ENE = 2;
        public const int POINT_ORDER_INEE = 3;
        public const int POINT_ORDER_IENE = 4;

        public const string POINT_ORDER_NEE_TEXT = "Northing, Easting, Elevation";
        public const string POINT_ORDER_ENE_TEXT = "Easting, Northing, Elevation";
        public const string POINT_ORDER_INEE_TEXT = "ID, Northing, Easting, Elevation";
        public const string POINT_ORDER_IENE_TEXT = "ID, Easting, Northing, Elevation";
        #endregion
        #region XYZ File Export
        /// <summary>
        /// Defines the values to write to an XYZ file
        /// </summary>
        public const Int32 EXP_POINT_TYPE_RANDOM = 1;
        /// <summary>
        /// Export type codes reuse the values 1 to 4, so they cannot be told apart from the import
        /// order codes by value alone.
        /// </summary>
        public const Int32 EXP_POINT_TYPE_BREAKLINE = 2;
        public const Int32 EXP_POINT_TYPE_INTERIOR = 3;
        public const Int32 EXP_POINT_TYPE_EXTERIOR = 4;

        public const string EXP_POINT_TYPE_RANDOM_TEXT = "Random";
        public const string EXP_POINT_TYPE_BREAKLINE_TEXT = "Breakline";
        public const string EXP_POINT_TYPE_INTERIOR_TEXT = "Interior Boundary";
        public const string EXP_POINT_TYPE_EXTERIOR_TEXT = "Exterior Boundary";
        #endregion
        #region Display and Annotate Feature Behavior
        /// <summary>
        /// Defines the Display behavior of the Tin.
        /// </summary>
        public const int TRIANGLES_DISPLAYED = 0x1;
        /// <summary>
        /// Each display flag is a distinct power of two, so flags combine with bitwise OR and are
        /// tested with AND: TRIANGLES | CONTOURS gives 0x3, and 0x3 &amp; 0x2 is nonzero, so
        /// contours are shown.
        /// </summary>
        public const int CONTOURS_DISPLAYED = 0x2;
        public const int EXTERIOR_BOUNDARIES_DISPLAYED = 0x4;
        public const int BREAKLINES_DISPLAYED = 0x8;
        public const int SURFACE_ELEVATIONS_DISPLAYED = 0x10;
        public const int SPOT_ELEVATIONS_DISPLAYED = 0x20;
        public const int CROSSING_SEGMENTS_DISPLAYED = 0x40;
        public const int INTERIOR_BOUNDARIES_DISPLAYED = 0x80;
        public const int ISLANDS_DISPLAYED = 0x100;
        public const int SPOT_FEATURES_DISPLAYED = 0x200;
        /// <summary>
        /// Defines the Annotate behavior of the Tin.
        /// </summary>
        public const int SPOT_FEATURES_ANNOTATED = 0x1;
        public const int EXTERIOR_BOUNDARIES_ANNOTATED = 0x2;
        public const int BREAKLINES_ANNOTATED = 0x4;
        /// <summary>
        /// The annotate flags skip 0x8 but remain distinct bits; their values overlap the display
        /// flags, since 0x2 means contours there but exterior boundaries here, so a mask must be
        /// read against its own set.
        /// </summary>
        public const int INTERIOR_BOUNDARIES_ANNOTATED = 0x10;
        public const int ISLANDS_ANNOTATED = 0x20;

        #endregion
        /// <summary>
        /// Defines the Null Elevation Value
        /// </summary>
        public const double NULL_ELEVATION = -99999.0;
        /// <summary>
        /// Two separate sentinels exist, -99999.0 and -100.0, and they are not interchangeable.
        /// </summary>
        public const double NULL_ELEVATION_USE_VALUE = -100.0;      // User defined invalid value.

        /// <summary>
        /// Defines the Feature Definition Values in the DTM
        /// </summary>
        public const Int32 DTM_GROUP_SPOT = 1;
        /// <summary>
        /// Feature codes are plain sequential values from 1 to 10, not bit flags, so they cannot be
        /// combined.
        /// </summary>
        public const Int32 DTM_BREAKLINE = 2;
        public const Int32 DTM_CONTOUR = 3;
        public const Int32 DTM_ISLAND = 4;
        public const Int32 DTM_TRIANGLE = 5;
        public const Int32 DTM_EXTERIOR_BOUNDARY = 6;
        public const Int32 DTM_INTERIOR_BOUNDARY = 7;
        public const Int32 DTM_SURFACE_ELEVATION = 8;
        public const Int32 DTM_SPOT_ELEVATION = 9;
        public const Int32 DTM_CROSSING_SEGMENT = 10;
        public const Double DEFAULT_PT_TO_LINE_TOLERANCE = 0.00010;
        public const Double DEFAULT_PT_TO_PT_TOLERANCE = 0.00010;
        /// <summary>
        /// This needs Int64 because -9898989898 is below the Int32 minimum of -2147483648.
        /// </summary>
        public const Int64 DTM_NULL_FEATURE_ID = -9898989898;
    }
}
