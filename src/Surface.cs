/*
 * Keeps the settings and summary statistics of one triangulated terrain model, and fronts its DTM,
 * which is read from and written to files named after the surface in a caller-given directory.
 * Settings go out as XML to name.tind and the DTM to name.tin; Save writes the XML when either
 * change flag is set, and the DTM only when geometry changed. Most query methods load the DTM into
 * dtmInput only when it is null, fill a caller's list through a browse callback, and dispose it
 * again only if they loaded it. Edits set the change flags, and DisposeDTM(false) keeps unsaved
 * geometry in memory. Four display and four annotation bit masks record, per view, what is drawn
 * or labelled.
 */
using System;
using System.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using Bentley.Civil;
using Bentley.Civil.DTM;
using Bentley.Geometry;
using Bentley.Civil.Geometry.Linear;

namespace CyvaRex
{
    #region Surface class
	public class Surface
	{
        /// <summary>
        /// Bit values that the SetXxxAsDisplayed wrappers pass to SetAsDisplayed and OR into a
        /// view's display mask. Each is taken from SurfaceConstants, so two settings stay
        /// independent only if those values occupy distinct bits.
        /// </summary>
        const int DRAW_TRIANGLES = SurfaceConstants.TRIANGLES_DISPLAYED;
        const int DRAW_CONTOURS = SurfaceConstants.CONTOURS_DISPLAYED;
        const int DRAW_BOUNDARIES = SurfaceConstants.EXTERIOR_BOUNDARIES_DISPLAYED;
        const int DRAW_DRAPES = SurfaceConstants.BREAKLINES_DISPLAYED;
        const int DRAW_SURFACEELEVATION = SurfaceConstants.SURFACE_ELEVATIONS_DISPLAYED;
        const int DRAW_SPOTELEVATION = SurfaceConstants.SPOT_ELEVATIONS_DISPLAYED;
        const int DRAW_INVALIDSEGMENTS = SurfaceConstants.CROSSING_SEGMENTS_DISPLAYED;
        const int DRAW_INTERIOR = SurfaceConstants.INTERIOR_BOUNDARIES_DISPLAYED;
        const int DRAW_ISLANDS = SurfaceConstants.ISLANDS_DISPLAYED;
        const int DRAW_SPOT = SurfaceConstants.SPOT_FEATURES_DISPLAYED;

        /// <summary>
        /// Bit values that the SetXxxAsAnnotated wrappers pass to SetAsAnnotated for the per-view
        /// annotation masks.
        /// </summary>
        const int ANNOTATE_SPOT = SurfaceConstants.SPOT_FEATURES_ANNOTATED;
        const int ANNOTATE_BOUNDARIES = SurfaceConstants.EXTERIOR_BOUNDARIES_ANNOTATED;
        const int ANNOTATE_DRAPES = SurfaceConstants.BREAKLINES_ANNOTATED;
        const int ANNOTATE_INTERIOR = SurfaceConstants.INTERIOR_BOUNDARIES_ANNOTATED;
        const int ANNOTATE_ISLANDS = SurfaceConstants.ISLANDS_ANNOTATED;

        /// <summary>
        /// The feature types that SurfaceList.GetDescriptiveFeatureText names, valued as
        /// SurfaceConstants' feature definition values.
        /// </summary>
        public enum FeatureType
        {
            RandomSpot = SurfaceConstants.DTM_GROUP_SPOT,
            BreakLine = SurfaceConstants.DTM_BREAKLINE,
            Island = SurfaceConstants.DTM_ISLAND,
            ExteriorBoundary = SurfaceConstants.DTM_EXTERIOR_BOUNDARY,
            HoleBoundary = SurfaceConstants.DTM_INTERIOR_BOUNDARY
        }

        /// <summary>
        /// Base name of the spot elevation file (uid + ".spot"), while the DTM and metadata files
        /// are named by name instead.
        /// </summary>
        int uid = 0;
        string name = "";
        string description = "";
        int surfaceType = SurfaceConstants.DEFAULT_SURFACE_TYPE;
        bool surfaceIsActive = false;
        /// <summary>
        /// Set by DTM edits, triangulation and view-mask changes. Save writes the .tind file when
        /// this or the geometry flag is set, and SaveMetaData clears both.
        /// </summary>
        bool metaDataHasChanged = false;
        /// <summary>
        /// True while dtmInput holds edits not yet written to name.tin. While it is set,
        /// DisposeDTM(false) keeps the DTM in memory; SaveDTMData clears it after a successful
        /// write.
        /// </summary>
        bool geometryDataHasChanged = false;
        /// <summary>
        /// This, the two tolerances and edgeOption are only stored on the object; Triangulate hands
        /// them to the DTM just before each triangulation.
        /// </summary>
        double maxTriangleLength = 0.0;
        string triangleColor = "";
        double pointToPointTolerance = SurfaceConstants.DEFAULT_PT_TO_PT_TOLERANCE;
        double pointToLineTolerance = SurfaceConstants.DEFAULT_PT_TO_LINE_TOLERANCE;
        DTMEdgeOption edgeOption = DTMEdgeOption.Both;
        /// <summary>
        /// The bounds stay null until UpdateDTMFeatureCounts copies a non-null DTM range, and
        /// ResetSurfaceGeometryVariables returns them to null, so null reads as bounds not known.
        /// </summary>
        double? minElevation = null;
        double? maxElevation = null;
        double? minNorthing = null;
        double? maxNorthing = null;
        double? minEasting = null;
        double? maxEasting = null;
        /// <summary>
        /// These counts are refreshed from the DTM by UpdateDTMFeatureCounts after each successful
        /// triangulation.
        /// </summary>
        int featureRandomCnt = 0;
        int featureBreaklinesCnt = 0;
        int featureExteriorCnt = 0;
        int featureInteriorCnt = 0;
        int featureIslandsCnt = 0;
        int triangleCnt = 0;
        /// <summary>
        /// Wall-clock seconds of the last successful Triangulate call, measured with DateTime.Now
        /// before and after.
        /// </summary>
        double triangulationSecs = 0.0;
        /// <summary>
        /// One display bit mask per view number 1 to 4. SetAsDisplayed and GetDisplayMask map view
        /// numbers onto these fields, and any other view number is ignored or reads as 0.
        /// </summary>
        int view1Mask = 0;
        int view2Mask = 0;
        int view3Mask = 0;
        int view4Mask = 0;
        /// <summary>
        /// Annotation bit masks for views 1 to 4, mapped the same way by SetAsAnnotated and
        /// GetAnnotationMask.
        /// </summary>
        int annotation1Mask = 0;
        int annotation2Mask = 0;
        int annotation3Mask = 0;
        int annotation4Mask = 0;
        bool smoothContours = false;
        bool clipMinorContours = false;
        bool labelMajorContours = false;
        /// <summary>
        /// Entered in degrees. GetContours converts it into the percent slope held in
        /// maxSlopePercentageForContours.
        /// </summary>
        double maxSlopeAngleForContours = 0.0;
        /// <summary>
        /// Together with contourInterval this sets the major contour spacing, interval * (minors +
        /// 1), used by BrowseToGetContours; a value of 0 turns slope clipping off.
        /// </summary>
        double minorsPerMajorContour = 0.0;
        double contourInterval = 0.0;
        /// <summary>
        /// The in-memory DTM, loaded lazily from name.tin. Null means not loaded, and methods that
        /// need it call LoadDTMFromDiskIfNecessary; DisposeDTM releases it and sets it back to
        /// null.
        /// </summary>
        DTM dtmInput = null;
        int contourLabelInterval = 0;
        /// <summary>
        /// Derived in GetContours on every call from maxSlopeAngleForContours; for example, 45
        /// degrees gives tan = 1, which is stored as 100.
        /// </summary>
        double maxSlopePercentageForContours = 0.0;
        /// <summary>
        /// Overwritten in GetContours from smoothContours before each contour browse.
        /// </summary>
        DTMContourSmoothingMethod contourSmoothingMethod = DTMContourSmoothingMethod.PolynomialFitting;

        /// <summary>
        /// XmlSerializer in SaveMetaData needs a public parameterless constructor; here all fields
        /// keep their initial values.
        /// </summary>
        public Surface()
        {
        }

        /// <summary>
        /// Builds a surface from its stored settings. Counts, bounds and view masks keep their
        /// defaults, and the metadata flag is set so that the first Save writes the .tind file.
        /// </summary>
        public Surface(
            int inUid,
            string inName,
            string inDescription,
            string inTriangleColor,
            double inMaxTriangleLength,
            int inSurfaceType,
            double inPointToPointTolerance,
            double inPointToLineTolerance,
            DTMEdgeOption inEdgeOption,
            double inContourInterval,
            int inContourLabelInterval,
            bool inSmoothContours,
            bool inClipContours,
            double inMaximumSlopeAngle,
            bool inMetaDataHasChanged)
        {
            uid = inUid;
            name = inName;
            description = inDescription;
            maxTriangleLength = inMaxTriangleLength;
            triangleColor = inTriangleColor;
            surfaceType = inSurfaceType;
            edgeOption = inEdgeOption;
            pointToPointTolerance = inPointToPointTolerance;
            pointToLineTolerance = inPointToLineTolerance;
            contourInterval = inContourInterval;
            contourLabelInterval = inContourLabelInterval;
            smoothContours = inSmoothContours;
            clipMinorContours = inClipContours;
            maxSlopeAngleForContours = inMaximumSlopeAngle;
            metaDataHasChanged = true;

        }  // end Surface

        /// <summary>
        /// Copies every field except dtmInput, change flags included, so the copy starts with no
        /// DTM loaded and reads name.tin on first use.
        /// </summary>
        public Surface(Surface inSurface)
        {
            uid = inSurface.uid;
            name = inSurface.name;
            description = inSurface.description;
            surfaceType = inSurface.surfaceType;

            surfaceIsActive = inSurface.surfaceIsActive;
            metaDataHasChanged = inSurface.metaDataHasChanged;
            geometryDataHasChanged = inSurface.geometryDataHasChanged;
            maxTriangleLength = inSurface.maxTriangleLength;
            triangleColor = inSurface.triangleColor;
            minElevation = inSurface.minElevation;
            maxElevation = inSurface.maxElevation;
            minNorthing = inSurface.minNorthing;
            maxNorthing = inSurface.maxNorthing;
            minEasting = inSurface.minEasting;
            maxEasting = inSurface.maxEasting;
            pointToLineTolerance = inSurface.pointToLineTolerance;
            pointToPointTolerance = inSurface.pointToPointTolerance;
            edgeOption = inSurface.edgeOption;
            featureRandomCnt = inSurface.featureRandomCnt;
            featureBreaklinesCnt = inSurface.featureBreaklinesCnt;
            featureExteriorCnt = inSurface.featureExteriorCnt;
            featureInteriorCnt = inSurface.featureInteriorCnt;
            featureIslandsCnt = inSurface.featureIslandsCnt;
            triangleCnt = inSurface.triangleCnt;
            triangulationSecs = inSurface.triangulationSecs;
            view1Mask = inSurface.view1Mask;
            view2Mask = inSurface.view2Mask;
            view3Mask = inSurface.view3Mask;
            view4Mask = inSurface.view4Mask;
            annotation1Mask = inSurface.annotation1Mask;
            annotation2Mask = inSurface.annotation2Mask;
            annotation3Mask = inSurface.annotation3Mask;
            annotation4Mask = inSurface.annotation4Mask;
            smoothContours = inSurface.smoothContours;
            clipMinorContours = inSurface.clipMinorContours;
            labelMajorContours = inSurface.labelMajorContours;
            maxSlopeAngleForContours = inSurface.maxSlopeAngleForContours;
            minorsPerMajorContour = inSurface.minorsPerMajorContour;
            contourInterval = inSurface.contourInterval;
            contourLabelInterval = inSurface.contourLabelInterval;
            maxSlopePercentageForContours = inSurface.maxSlopePercentageForContours;
            contourSmoothingMethod = inSurface.contourSmoothingMethod;
            
        }  // end Surface

        /// <summary>
        /// Clears the bounds to null and the counts and timing to zero. UpdateDTMFeatureCounts
        /// calls this first, so a DTM with an empty range leaves the bounds null rather than stale.
        /// </summary>
        public void ResetSurfaceGeometryVariables()
        {
            minElevation = null;
            maxElevation = null;
            minNorthing = null;
            maxNorthing = null;
            minEasting = null;
            maxEasting = null;
            featureRandomCnt = 0;
            featureBreaklinesCnt = 0;
            featureExteriorCnt = 0;
            featureInteriorCnt = 0;
            featureIslandsCnt = 0;
            triangleCnt = 0;
            triangulationSecs = 0.0;
        }

        /// <summary>
        /// With unsaved geometry and forceDispose false, this returns with the DTM still loaded so
        /// the edits survive. Otherwise it disposes and nulls dtmInput so the next use reloads from
        /// disk. Query methods pass false, so an edited DTM stays alive across their calls.
        /// </summary>
        public void DisposeDTM(bool forceDispose)
        {
            //  We will give the calling process the opportunity to abort.
            //  Normally when we dispose of the DTM it is because we have
            //  changed it.  Therefore we will give the user a chance to
            //  abort most changes.
            //
            if (geometryDataHasChanged == true )
            {
                if (forceDispose == false)
                {
                    return;
                }
            }

            if (null != dtmInput)
            {
                dtmInput.Dispose();
                // Nulling the field is what makes LoadDTMFromDiskIfNecessary read the file again
                // on the next call.
                dtmInput = null;
            }
        }

        /// <summary>
        /// Removes uid.spot from directoryPath if it exists. A failed delete is swallowed, so the
        /// caller gets no signal either way.
        /// </summary>
        public void DeleteSpotElevationFile(string directoryPath)
        {
            // directoryPath is concatenated as is, so it must end with a separator; for example,
            // "dir/" with uid 7 gives "dir/7.spot".
            string fileName = directoryPath + uid + ".spot";

            if (System.IO.File.Exists(fileName))
            {
                try
                {
                    System.IO.File.Delete(fileName);
                }
                catch (System.Exception ex)
                {
                    string mess = ex.Message;
                }
            }
        }

        /// <summary>
        /// Returns true when nothing needed writing or when each needed write succeeded. The
        /// geometry flag is captured first because SaveMetaData clears it, and the captured value
        /// decides whether the .tin file is written afterwards.
        /// </summary>
        public bool Save(string directoryPath)
        {
            bool retVal = this.GeometryHasChanged;

            if (true == this.MetaDataHasChanged || true == this.GeometryHasChanged)
            {
                try
                {
                    // The metadata file name comes from Name, so renaming a surface writes a new
                    // file rather than replacing the old one.
                    string fileName = directoryPath + this.Name + ".tind" ;
                    SaveMetaData(fileName);
                }
                catch (System.Exception ex)
                {
                    string mess = ex.Message;
                    // The write may have failed after SaveMetaData cleared the flags, so they are set again.
                    this.geometryDataHasChanged = retVal;
                    this.metaDataHasChanged = true;
                    return false;
                }  
            }

            // retVal still holds the geometry flag from before SaveMetaData cleared it. If the DTM
            // write fails, SaveDTMData sets the flag again before this returns false.
            if (true == retVal)
            {
                try
                {
                    string fileName = directoryPath + this.Name + ".tin" ;
                    this.SaveDTMData(fileName);
                }
                catch (System.Exception ex)
                {
                    string mess = ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// If nothing is loaded, this first loads the file it is about to overwrite. If that load
        /// fails, nothing is written and no exception reaches the caller. A failed write sets the
        /// geometry flag again and is thrown to the caller.
        /// </summary>
        public void SaveDTMData(string fileName)
        {
            // A null DTM means there are no in-memory edits, so the file named here is loaded and
            // written straight back.
            if (null == dtmInput)
            {
                LoadDTMFromDiskIfNecessary(ref dtmInput, fileName);
            }

            if (null != dtmInput)
            {
                try
                {
                    dtmInput.Save(fileName);
                    // The flag must be cleared before DisposeDTM(false); in the other order the
                    // dispose would be refused and the DTM would stay loaded.
                    geometryDataHasChanged = false;  // Reset bool
                    DisposeDTM(false);
                }
                catch (System.Exception ex)
                {
                    string mess = ex.Message;
                    geometryDataHasChanged = true;
                    // The flag is set to true before the rethrow, so Save returns false and
                    // DisposeDTM(false) keeps the edits in memory.
                    throw;
                }
            }
        }

        /// <summary>
        /// Serializes this object's public state as XML into fileName. The StreamWriter replaces
        /// any existing file.
        /// </summary>
        public void SaveMetaData(string fileName)
        {
            TextWriter writer = new StreamWriter(fileName);
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // The flags are cleared before serializing, so the written file records an unchanged
            // surface. If serialization throws, Save sets them again.
            GeometryHasChanged = false;
            MetaDataHasChanged = false;
            try
            {
                serializer.Serialize(writer, this);
            }
            finally
            {
                // Closing in finally releases the file even when serialization throws.
                writer.Close();
            }
        }

        /// <summary>
        /// Convenience form that loads straight into the dtmInput field.
        /// </summary>
        private void OpenByFile(string fileName)
        {
            OpenByFile(ref dtmInput, fileName);
        }

        /// <summary>
        /// A missing file returns false and leaves dtm as it was, so a null dtm stays null.
        /// DTM.Import replaces any DTM created just above, which is then disposed.
        /// </summary>
        private bool OpenByFile(ref DTM dtm, string fileName)
        {
            if( false == System.IO.File.Exists(fileName))
            {
                return false;
            }

            if (null == dtm)
            {
                dtm = new DTM();
            }

            try
            {
                DTM imported = DTM.Import(fileName);
                // The previous object, whether supplied or created above, is disposed only after
                // the import succeeds.
                dtm.Dispose();
                dtm = imported;
                return true;
            }
            catch (System.Exception ex)
            {
                // When dtm is the dtmInput field passed by ref, this disposes the DTM created
                // above and nulls the field, so callers see null after a failed import. This does
                // not happen if unsaved geometry blocks the dispose.
                DisposeDTM(false);
                string mess = ex.Message;
                return false;
            }  //  End of "try" 

        }  // end OpenByFile

        /// <summary>
        /// pointOrder 1 writes "y x z", 2 writes "x y z", 3 writes "id y x z" and 4 writes "id x y z". Any other
        /// value leaves line unchanged. "N2" gives two decimals with the current culture's group
        /// separators. For example, 1234.5 becomes "1,234.50" in an en-US culture.
        /// </summary>
        public void FormatLine(ref string line, int id, DPoint3d point, int pointOrder)
        {
            string xPointStr = point.x.ToString("N2");
            string yPointStr = point.y.ToString("N2");
            string zPointStr = point.Z.ToString("N2");

            switch (pointOrder)
            {
                case SurfaceConstants.POINT_ORDER_NEE:
                    line = yPointStr + " " + xPointStr + " " + zPointStr ;
                    break;
                case SurfaceConstants.POINT_ORDER_ENE:
                    line = xPointStr + " " + yPointStr + " " + zPointStr;
                    break;
                case SurfaceConstants.POINT_ORDER_INEE:
                    line = id + " " + yPointStr + " " + xPointStr + " " + zPointStr;
                    break;
                case SurfaceConstants.POINT_ORDER_IENE:
                    line = id + " " + xPointStr + " " + yPointStr + " " + zPointStr;
                    break;

                default:
                    break;
            }  // end switch

        }

        /// <summary>
        /// On a write failure it flushes and closes the stream and returns false, so the caller
        /// must not write to it again. On success the stream stays open.
        /// </summary>
        public bool WriteLine(System.IO.StreamWriter stream, string line)
        {
            try
            {
                stream.WriteLine(line);
                return true;
            }
            catch (System.Exception ex)
            {
                stream.Flush();
                stream.Close();
                string mess = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Drapes the polyline through points onto the surface, returning the draped element in
        /// nSection and the highest draped z in maxElevation. The parameter hides the field of the
        /// same name, so the stored bounds are untouched. Unlike the list getters, it never
        /// disposes a DTM it loaded.
        /// </summary>
        public void GetProfile(ref DTMDrapedLinearElement nSection, ref double maxElevation, string directoryPath, DPoint3d[] points)
        {
            nSection = null;
            // Both outputs are reset first, so a missing DTM yields null and 0.0. Because the
            // running maximum starts at 0.0, a profile lying wholly below zero, for example with z
            // values -3 and -1, reports 0.0.
            maxElevation = 0.0;
            LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (dtmInput == null)
                return;

            // Drape on the selected surface
            LineString3d linearElement = new LineString3d(points);

            nSection = this.dtmInput.DrapeLinearElement(linearElement, 0.0);

            // Display the Profile for this line string
            if (null != nSection && null != nSection.Profile)
            {
                IEnumerator pointEnumerator = nSection.GetEnumerator();
                // The enumerator is reset before the first MoveNext, so the walk covers every
                // draped point from the start.
                pointEnumerator.Reset();

                while (pointEnumerator.MoveNext())
                {
                    DTMDrapedLinearElementPoint drapedPoint = pointEnumerator.Current as DTMDrapedLinearElementPoint;
                    if (drapedPoint.Coordinates.z > maxElevation)
                    {
                        maxElevation = drapedPoint.Coordinates.z;
                    }
                }
            }  // end if non zero profile line

        }  // end GetProfile

        /// <summary>
        /// Returns the surface z under the plan point (x, y), or SurfaceConstants.NULL_ELEVATION
        /// when no DTM loads or the point lies outside the surface or inside a void. A DTM loaded
        /// here stays loaded afterwards.
        /// </summary>
        public double DrapeToGetElevation(string directoryPath, double x, double y)
        {
            DPoint3d point = new DPoint3d(x, y, 0.0);

            LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return SurfaceConstants.NULL_ELEVATION;


            // Drape on the selected surface
            //
            DTMDrapedPoint dtmDP = this.dtmInput.DrapePoint(point);

            if (DTMDrapedPointCode.External == dtmDP.Code)
            {
                return SurfaceConstants.NULL_ELEVATION;
            }

            if (DTMDrapedPointCode.Void == dtmDP.Code)
            {
                return SurfaceConstants.NULL_ELEVATION;
            }

            return dtmDP.Coordinates.z;

        }  // end Drape

        //  Delegate for browsing contours
        //
        bool BrowseToGetContours(DPoint3d[] points, DPoint3d direction, object oArg)
        {
            // Callback run for each contour that BrowseContours finds, with points as the contour
            // polyline. A contour is kept unless minor clipping applies and the midpoint of one of
            // its segments drapes to a slope above maxSlopePercentageForContours. False goes back
            // to the browse only when adding to the list throws.
            Boolean oKayToUse = true;

            // A null oArg collects nothing and still returns true, so the browse continues.
            if (null != oArg)
            {
                if (true == this.clipMinorContours && 0 < this.minorsPerMajorContour)
                {
                    // Worked example: with interval 1.0 and 4 minors the spacing is 5.0. A z of
                    // 15.0 leaves 0 and counts as major, so it is never clipped; a z of 13.0
                    // leaves 3.0 and counts as minor, so it is slope-tested.
                    double checkModulo = direction.z % (this.contourInterval * (this.minorsPerMajorContour + 1));

                    if (0.0 != checkModulo)
                    {
                        DPoint3d midPoint = new DPoint3d(0.0,0.0,0.0);
                        DPoint3d pLine    = new DPoint3d(0.0,0.0,0.0);
                        DPoint3d pLine2   = new DPoint3d(0.0,0.0,0.0);


                        // Each segment from i to i+1 is tested at its midpoint. A contour with
                        // fewer than two points has no segments and is kept.
                        for(Int32 i = 0; i < (points.Length)-1; i++)
                        {
                            pLine.X  = points[i].X;
                            pLine.Y  = points[i].Y;
                            pLine.Z  = points[i].Z;
                            pLine2.X = points[i+1].X;
                            pLine2.Y = points[i+1].Y;
                            pLine2.Z = points[i+1].Z;
                            
                            // Interpolating with fraction 0.5 between the segment's two ends gives
                            // its midpoint, which is then draped onto the DTM.
                            midPoint.Interpolate(ref pLine,0.5,ref pLine2);
                            DTMDrapedPoint dtmDP = this.dtmInput.DrapePoint(midPoint);

                            // Compared against the percentage set in GetContours. For example, a
                            // 30-degree limit gives about 57.7, so a midpoint slope of 60 drops
                            // the whole contour.
                            if(dtmDP.Slope > this.maxSlopePercentageForContours)
                            {
                                oKayToUse = false;
                                break;
                            }

                        }  // end for
                       
                    }  //end if
                }  // end if

                if( true == oKayToUse)
                {
                    // The whole polyline array becomes one list element.
                    ArrayList list = oArg as ArrayList; 
                    try
                    {
                        list.Add(points);
                    }
                    catch (System.Exception ex)
                    {
                        string mess = ex.Message;
                        return false;
                    }

                }  // end if kay to use

            }  // end if
            return true;
        } // end BrowseToGetContours

        /// <summary>
        /// Stores five contour settings only. It leaves the change flags and minorsPerMajorContour
        /// alone; the slope percentage is derived later in GetContours.
        /// </summary>
        public void SetContourParameters(double inContourInterval, int inContourLabelInterval, bool inSmoothContours, bool inClipContours, double inMaximumSlopeAngle)
        {
           contourInterval            = inContourInterval;       
           contourLabelInterval       = inContourLabelInterval;
           smoothContours             = inSmoothContours;         
           clipMinorContours          = inClipContours;
           maxSlopeAngleForContours   = inMaximumSlopeAngle;
        }  // end SetContourParameters

        /// <summary>
        /// Clears contourList and fills it with one DPoint3d[] per contour at contourInterval
        /// spacing. A browse exception is swallowed, leaving whatever was collected before it.
        /// </summary>
        public void GetContours(ref ArrayList contourList, string directoryPath)
        {
            bool loadedFromDisk = false;
            contourList.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput )
                return;  // unable to load the DTM

            // Degrees to radians, then tan as a percent. For example, 45 degrees gives 0.785 rad,
            // tan 1, and so 100. Abs makes a negative angle act like its positive value.
            double maximumAngleInRadians = this.maxSlopeAngleForContours * (Math.PI / 180.0);
            this.maxSlopePercentageForContours = (Math.Abs(Math.Tan(maximumAngleInRadians)));
            this.maxSlopePercentageForContours = this.maxSlopePercentageForContours * 100.0;

            if (true == this.smoothContours)
            {
                contourSmoothingMethod = DTMContourSmoothingMethod.PolynomialFitting;
            }
            else
            {
                contourSmoothingMethod = DTMContourSmoothingMethod.None;

            }


            ContoursBrowsingCriteria crit = new ContoursBrowsingCriteria(contourInterval);
            crit.SmoothingOption          = contourSmoothingMethod;


            ContoursBrowsingDelegate mydelegate = new ContoursBrowsingDelegate(BrowseToGetContours);
            try
            {
                // contourList is passed as the browse argument, which reaches BrowseToGetContours
                // non-null, so contours are collected.
                dtmInput.BrowseContours(crit, mydelegate, contourList);
            }
            catch (System.Exception ex)
            {
                string mess = ex.Message;
            }  

            // Only a DTM loaded by this call is released, and DisposeDTM(false) still keeps one
            // holding unsaved edits.
            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }

        }  // end GetContours

        /// <summary>
        /// Fills list with one DPoint3d[] per void feature. A BrowseFeatures exception is not
        /// caught here, so it reaches the caller before the dispose step runs.
        /// </summary>
        public void GetInteriorBoundaries(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM

            
            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del  = new FeaturesBrowsingDelegate(BrowseToGetLinearFeatures);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.Void, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }

        }  // end GetInteriorBoundaries

        /// <summary>
        /// Entries alternate: a feature id string, then that feature's point array, so the list
        /// holds two elements per void.
        /// </summary>
        public void GetInteriorBoundariesWithIds(ref ArrayList list, string directoryPath, bool addIds)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetLinearFeaturesWithIds);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.Void, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }

        /// <summary>
        /// Fills list with one DPoint3d[] per hull line of the surface.
        /// </summary>
        public void GetExteriorBoundaries(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetLinearFeatures);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.HullLine, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }

        }  // end GetExteriorBoundaries

        /// <summary>
        /// Hull lines as alternating id string and point array entries.
        /// </summary>
        public void GetExteriorBoundariesWithIds(ref ArrayList list, string directoryPath, bool addIds)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetLinearFeaturesWithIds);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.HullLine, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }

        /// <summary>
        /// This passes false, but the WithIds getters add ids regardless, so both lists hold id and
        /// point-array pairs.
        /// </summary>
        public void GetBoundaries(ref ArrayList interiorBoundaryList, ref ArrayList exteriorBoundaryList, string directoryPath)
        {
            GetBoundariesWithIds(ref interiorBoundaryList, ref exteriorBoundaryList, directoryPath, false);
        }

        /// <summary>
        /// Each getter loads and releases on its own, so a DTM that is not yet loaded is read from
        /// disk twice.
        /// </summary>
        public void GetBoundariesWithIds(ref ArrayList interiorBoundaryList, ref ArrayList exteriorBoundaryList, string directoryPath, bool addIds)
        {
            GetInteriorBoundariesWithIds(ref interiorBoundaryList, directoryPath, addIds);
            GetExteriorBoundariesWithIds(ref exteriorBoundaryList, directoryPath, addIds);
        }

        /// <summary>
        /// Crossing-feature callback that stores each error object as one list element.
        /// </summary>
        bool BrowseToGetCrossingFeatures(DtmCrossingFeatureError crossError, object oArg)
        {
            ArrayList list = oArg as ArrayList;
            list.Add(crossError);
            return true;
        }

        public void GetCrossingFeatures(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            // Only breaklines are checked for crossings.
            CrossingFeaturesBrowsingCriteria crit = new CrossingFeaturesBrowsingCriteria();
            DTMFeatureType[] types = { DTMFeatureType.Breakline };
            crit.FeatureList = types;

            CrossingFeaturesBrowsingDelegate del = new CrossingFeaturesBrowsingDelegate(BrowseToGetCrossingFeatures);

            dtmInput.BrowseCrossingFeatures(crit, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }

        }  // end GetCrossingFeatures

        /// <summary>
        /// Fills list with one DPoint3d[] per breakline.
        /// </summary>
        public void GetBreaklines(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del  = new FeaturesBrowsingDelegate(BrowseToGetLinearFeatures);

             dtmInput.BrowseFeatures(crit, DTMFeatureType.Breakline, del, list);

             if (loadedFromDisk == true)
             {
                 DisposeDTM(false);
             }

        }  // end GetBreaklines

        /// <summary>
        /// Breaklines as alternating id string and point array entries.
        /// </summary>
        public void GetBreaklinesWithIds(ref ArrayList list, string directoryPath, bool addIds)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetLinearFeaturesWithIds);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.Breakline, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }

        /// <summary>
        /// Fills list with one DPoint3d[] per island.
        /// </summary>
        public void GetIslands(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del  = new FeaturesBrowsingDelegate(BrowseToGetLinearFeatures);

             dtmInput.BrowseFeatures(crit, DTMFeatureType.Island, del, list);

             if (loadedFromDisk == true)
             {
                 DisposeDTM(false);
             }

        }  // end GetIslands

        /// <summary>
        /// Islands as alternating id string and point array entries.
        /// </summary>
        public void GetIslandsWithIds(ref ArrayList list, string directoryPath, bool addIds)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetLinearFeaturesWithIds);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.Island, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }

        /// <summary>
        /// Removes the feature from the in-memory DTM and sets both flags, so the change reaches
        /// disk only at the next Save. It returns true whenever a DTM is loaded, whatever the
        /// delete did, and does not dispose the DTM.
        /// </summary>
        public bool DeleteFeatureById(string directoryPath, long id)
        {
            LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return false;  // unable to load the DTM

            // "D" on a long gives plain decimal digits, for example 42 gives "42", which
            // DTMFeatureId.FromString then parses.
            string lid = string.Format("{0:D}", id) ;
            DTMFeatureId fid = DTMFeatureId.FromString(lid);

            dtmInput.DeleteFeatureById(fid);
            geometryDataHasChanged = true;
            metaDataHasChanged     = true;

            return true;
        }

        /// <summary>
        /// Adds the spot's point array and returns true when id names a DTMSpot. Another feature
        /// type or an unknown id gives false with the list left empty.
        /// </summary>
        public bool GetSpotFeatureById(ref ArrayList list, string directoryPath, long id)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return false;  // unable to load the DTM


            string lid = string.Format("{0:D}", id);
            DTMFeatureId fid = DTMFeatureId.FromString(lid);

            DTMFeature aFeature = dtmInput.GetFeatureById(fid);


            if (true == loadedFromDisk)
            {
                DisposeDTM(false);
            }
            if (null != aFeature)
            {
                if (aFeature is DTMSpot)
                { 
                    DTMSpot ourSpot = aFeature as DTMSpot;
                    DPoint3d[] pointArray = ourSpot.GetPoints();

                    list.Add(pointArray);
                    return true;

                }  // end if
            }  //end if

            return false;
        }

        /// <summary>
        /// Selects the triangle containing point through the TIN editor and deletes it. Both flags
        /// are set only when the delete reports success, and any exception message lands in error.
        /// The DTM is not released, so the change waits for Save.
        /// </summary>
        public bool DeleteTriangle(ref string error, string directoryPath, DPoint3d point)
        {
            bool retVal = false;
            error = "";
            LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");


            if (null == dtmInput)
                return false;  // unable to load the DTM


            try 
            {
                DTMTinEditor ourEditor = dtmInput.GetTinEditor();


                retVal = ourEditor.Select(DTMDynamicFeatureType.Triangle, point);

                if (false == retVal)
                {
                    return false;
                }

                retVal = ourEditor.Delete();

                if( true == retVal)
                {
                    metaDataHasChanged = true;
                    geometryDataHasChanged = true;
                }
            

            }
            catch( Exception ex)
            { 
                error = ex.Message;
            }   // end try/catch

            return retVal;
        }

        /// <summary>
        /// Browse callback storing each feature's points as one array element. oArg must be an
        /// ArrayList, or the Add fails on null.
        /// </summary>
        bool BrowseToGetSpotFeatures(DTMFeatureInfo featureInfo, DPoint3d[] spotPoint, object oArg)
        {
            ArrayList list = oArg as ArrayList;
            list.Add(spotPoint);
            return true;
        }

        /// <summary>
        /// Adds the feature id text, then its points, so entries come in id-and-points pairs.
        /// </summary>
        bool BrowseToGetSpotFeaturesWithIds(DTMFeatureInfo featureInfo, DPoint3d[] spotPoint, object oArg)
        {
            string id;
            DTMFeatureId fid;

            ArrayList list = oArg as ArrayList;

            fid = featureInfo.DtmFeatureId;
            id = fid.ToString();
            list.Add(id);
            list.Add(spotPoint);
            return true;
        }

        /// <summary>
        /// Same storage as the spot callback; used by the boundary, breakline and island getters.
        /// </summary>
        bool BrowseToGetLinearFeatures(DTMFeatureInfo featureInfo, DPoint3d[] spotPoint, object oArg)
        {
            ArrayList list = oArg as ArrayList;
            list.Add(spotPoint);
            return true;
        }

        /// <summary>
        /// Id-then-points pair form of the linear callback, used by every WithIds getter shown.
        /// </summary>
        bool BrowseToGetLinearFeaturesWithIds(DTMFeatureInfo featureInfo, DPoint3d[] spotPoint, object oArg)
        {
            string id;
            DTMFeatureId fid;

            ArrayList list = oArg as ArrayList;

            fid = featureInfo.DtmFeatureId;
            id = fid.ToString();
            list.Add(id);
            list.Add(spotPoint);
            return true;
        }

        /// <summary>
        /// Fills list with one DPoint3d[] per spot feature.
        /// </summary>
        public void GetSpotFeatures(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetSpotFeatures);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.Spot, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }  // end GetSpotFeatures

        /// <summary>
        /// Spot features as alternating id string and point array entries.
        /// </summary>
        public void GetSpotFeaturesWithIds(ref ArrayList list, string directoryPath, bool addIds)
        {
            bool loadedFromDisk = false;
            list.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            FeaturesBrowsingCriteria crit = new FeaturesBrowsingCriteria();
            FeaturesBrowsingDelegate del = new FeaturesBrowsingDelegate(BrowseToGetSpotFeaturesWithIds);

            dtmInput.BrowseFeatures(crit, DTMFeatureType.Spot, del, list);

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }  // end GetSpotFeaturesWithIds

        /// <summary>
        /// Collects the surface elevation dynamic features through the triangle callback, so each
        /// element is a DPoint3d[]. Browse exceptions are swallowed.
        /// </summary>
        public void GetSurfaceElevations(ref ArrayList list, string directoryPath)
        {
            bool loadedFromDisk = false;

            list.Clear();
            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM

            try
            {
                DynamicFeaturesBrowsingCriteria crit = new DynamicFeaturesBrowsingCriteria();
                DynamicFeaturesBrowsingDelegate del = new DynamicFeaturesBrowsingDelegate(BrowseToGetTriangles);

                dtmInput.BrowseDynamicFeatures(crit, DTMDynamicFeatureType.SurfaceElevations, del, list);
            }
            catch (System.Exception ex)
            {
                string mess = ex.Message;
            }  

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
        }  // end GetSurfaceElevations

        /// <summary>
        /// Reads uid.spot from directoryPath, one "x,y,z" line per point, into boxed DPoint3d
        /// entries. For example, "10.5,20,3.25" gives (10.5, 20, 3.25). A missing file leaves the
        /// list empty, and a bad line stops the read, keeping the points read before it.
        /// </summary>
        public void GetSpotElevations(ref ArrayList list, string directoryPath)
        {
            char[] delim = { ',' };

            list.Clear();
            string fileName = directoryPath + uid + ".spot";
            System.IO.StreamReader file = null;
            try
            {
                // DPoint3d is a value type here, so each Add boxes a copy, and reusing point does
                // not change earlier entries.
                DPoint3d point;

                file = System.IO.File.OpenText(fileName);

                string line = file.ReadLine();
                while (line != null)
                {

                    // Fields after the third are ignored. A line with fewer than three fields
                    // throws, which ends the read.
                    string[] points = line.Split(delim);
                   
                    point.x = double.Parse(points[0]);
                    point.y = double.Parse(points[1]);
                    point.z = double.Parse(points[2]);
                    list.Add(point);
                    line = file.ReadLine();

                }  // end while
            }
            catch (System.Exception ex)
            {
                string mess = ex.Message;
            }  //  End of "try" for reading in the data
            finally
            {
                if (null != file)
                {
                    file.Close();
                }
            }

        } 

        /// <summary>
        /// Each triangle's vertex array becomes one list element.
        /// </summary>
        bool BrowseToGetTriangles(DTMDynamicFeatureType featureType, DPoint3d[] points, object oArg)
        {
            ArrayList list = oArg as ArrayList;
            list.Add(points);
            return true;
        }

        /// <summary>
        /// Fills triangleList with one vertex array per triangle. Browse exceptions are swallowed,
        /// leaving the triangles collected so far.
        /// </summary>
        public void GetTriangles(ref ArrayList triangleList, string directoryPath)
        {
            bool loadedFromDisk = false;
            triangleList.Clear();

            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if (null == dtmInput)
                return;  // unable to load the DTM


            if (dtmInput.TrianglesCount > 0)
            {
                //  Pre-allocate the array according to the number of triangles.
                //
                try
                {
                    // The list was just cleared, so only a failed allocation can throw here. That
                    // path returns with the list empty and skips the dispose step below.
                    triangleList.Capacity = dtmInput.TrianglesCount;
                }
                catch (System.Exception ex)
                {
                    string mess = ex.Message;
                    return;
                }  
            }

            TrianglesBrowsingCriteria crit = new TrianglesBrowsingCriteria();
            DynamicFeaturesBrowsingDelegate del = new DynamicFeaturesBrowsingDelegate(BrowseToGetTriangles);

            try
            {
                dtmInput.BrowseTriangles(crit, del, triangleList);
            }
            catch (System.Exception ex)
            {
                string mess = ex.Message;
            }  //  End of "try" for browsing triangles.

            // Drops spare capacity when the browse returned fewer triangles than the count.
            triangleList.TrimToSize();

            if (loadedFromDisk == true)
            {
                DisposeDTM(false);
            }
            
        }  // end GetTriangles

        /// <summary>
        /// Stores the values only; they take effect at the next Triangulate and set no change flag.
        /// </summary>
        public void SetTriangulationParamaters(double inPtToPtTolerance, double inPtToLineTolerance,DTMEdgeOption inEdgeOption, double inMaxTriangleLength)
        {
            maxTriangleLength = inMaxTriangleLength;
            edgeOption = inEdgeOption;
            pointToPointTolerance = inPtToPtTolerance;
            pointToLineTolerance = inPtToLineTolerance;
        }  // end

        /// <summary>
        /// This applies the stored tolerances and edge settings, triangulates, refreshes the counts
        /// and bounds, and then saves both files. On a triangulation exception it returns false
        /// with the message, and nothing is saved. If the save fails it returns false.
        /// </summary>
        public bool Triangulate(ref string errorMessage, string directoryPath)
        {
            bool loadedFromDisk = false;
            // Cleared up front so a failed run reports zero triangles and zero seconds.
            triangleCnt = 0;
            triangulationSecs = 0.0;
            errorMessage = "";
            loadedFromDisk = LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");

            if ( null == dtmInput )
                return false;
            // Timing starts before the parameters are applied, so that call is counted in
            // triangulationSecs.
            DateTime triangleStartDateTime = DateTime.Now;
       

           

            dtmInput.SetTriangulationParameters(pointToPointTolerance, pointToLineTolerance, edgeOption, maxTriangleLength);

            try
            {
                dtmInput.Triangulate();
            }
            catch (System.Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }


            DateTime triangleEndDateTime = DateTime.Now;

            // This must run before triangulationSecs is set, because its reset zeroes the timing.
            UpdateDTMFeatureCounts();
            TimeSpan diff = triangleEndDateTime - triangleStartDateTime;
            triangulationSecs = diff.TotalSeconds;

            // Setting both flags makes Save write both the .tind and the .tin file.
            this.metaDataHasChanged = true;
            this.geometryDataHasChanged = true;
            if (false == this.Save(directoryPath))
                return false;
            

            // After a successful Save, SaveDTMData has already released the DTM, so this call
            // finds dtmInput null.
            if (true == loadedFromDisk)
            {
                DisposeDTM(false);
            }
            return true;
        } // end Triangulate

        /// <summary>
        /// Adds a spot feature to the in-memory DTM, loading name.tin or starting a new DTM if
        /// there is none. Only the geometry flag is set, and the DTM stays loaded until saved.
        /// </summary>
        public DTMFeatureId AddSpotFeature(DPoint3d[] points, string directoryPath)
        {
            if (null == dtmInput)
            {
                LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");
            }

            if ( null == dtmInput)
            {
                 // A missing or unreadable file gives a fresh empty DTM, so the first feature
                 // added starts a new surface.
                 dtmInput = new DTM();
            }
            geometryDataHasChanged = true;
            return dtmInput.AddSpotFeature(points);

        }  // end AddSpotFeature

        /// <summary>
        /// Add a Spot Feature to the current surface in memory.  Assume the caller 
        /// will save it.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public DTMFeatureId AddSpotFeature(DPoint3d point, string directoryPath)
        {
            // Same loading and flag rules as the array overload.
            if (null == dtmInput)
            {
                LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");
            }

            if ( null == dtmInput)
            {
                 dtmInput = new DTM();
            }
            geometryDataHasChanged = true;
            return dtmInput.AddSpotFeature(point);

        }  // end AddSpotFeature

        /// <summary>
        /// Adds a linear feature of featureType, such as a breakline or boundary, under the same
        /// loading and flag rules as AddSpotFeature.
        /// </summary>
        public DTMFeatureId AddFeatureByPointString(DPoint3d[] points, DTMFeatureType featureType, string directoryPath)
        {
            if (null == dtmInput)
            {
                LoadDTMFromDiskIfNecessary(ref dtmInput, directoryPath + name + ".tin");
            }

            if (null == dtmInput)
            {
                dtmInput = new DTM();
            }
            geometryDataHasChanged = true;
            return dtmInput.AddLinearFeature(points, featureType);

        } // end AddFeatureByPointString

        private void UpdateDTMFeatureCounts()
        {
            this.ResetSurfaceGeometryVariables();
            featureBreaklinesCnt = dtmInput.BreakLinesCount;
            featureIslandsCnt    = dtmInput.IslandsCount;            
            triangleCnt          = dtmInput.TrianglesCount;
            featureInteriorCnt   = dtmInput.VoidsCount;
            // The exterior count is set to 1 for every triangulated surface.
            featureExteriorCnt   = 1;
            // Random features are all features minus breaklines; for example, 12 features with 5
            // breaklines gives 7.
            featureRandomCnt     = dtmInput.FeaturesCount - dtmInput.BreakLinesCount;

            // A null range leaves the bounds null from the reset above.
            if (false == dtmInput.Range3d.IsNull())
            {
                this.minEasting   = dtmInput.Range3d.low.x;
                this.maxEasting   = dtmInput.Range3d.high.x;
                this.minNorthing  = dtmInput.Range3d.low.y;
                this.maxNorthing  = dtmInput.Range3d.high.y;
                this.minElevation = dtmInput.Range3d.low.z;
                this.maxElevation = dtmInput.Range3d.high.z;
            }
        }  // end UpdateDTMFeatureCounts

        /// <summary>
        /// Returns true whenever dtm was null on entry, even if the file is missing or the import
        /// failed, so callers still check dtm for null. True also tells them this call loaded the
        /// DTM and they should release it.
        /// </summary>
        public bool LoadDTMFromDiskIfNecessary(ref DTM dtm, string fileName)
        {
            if( null == dtm)
            {
              OpenByFile( ref dtm, fileName);
              return true;
            }
            return false;
        }  // end function

        /// <summary>
        /// Example: mask 5 with bit 2 displayed gives 5 | 2 = 7; mask 5 with bit 4 hidden gives 5
        /// &amp; ~4 = 1.
        /// </summary>
        void SetBitMask(ref int viewMask, bool displayed, int bitMask)
        {
            if (true == displayed)
            {
                viewMask = viewMask | bitMask;
            }
            else
            {
                viewMask = viewMask & ~bitMask;
                
            }
        }

      
        /// <summary>
        /// Only views 1 to 4 change a mask and set the metadata flag; any other view number is
        /// silently ignored.
        /// </summary>
        void SetAsDisplayed(int view, bool displayed, int displayMask)
        {

            if (1 == view)
            {
                SetBitMask(ref view1Mask, displayed, displayMask);
                this.metaDataHasChanged = true;
            }
            else if (2 == view)
            {
                SetBitMask(ref view2Mask, displayed, displayMask);
                this.metaDataHasChanged = true;
            }
            else if (3 == view)
            {
                SetBitMask(ref view3Mask, displayed, displayMask);
                this.metaDataHasChanged = true;
            }
            else if (4 == view)
            {
                SetBitMask(ref view4Mask, displayed, displayMask);
                this.metaDataHasChanged = true;
            }
        }  // end SetAsDisplayed

        void SetAsAnnotated(int view, bool annotated, int annotationMask)
        {

            if (1 == view)
            {
                SetBitMask(ref annotation1Mask, annotated, annotationMask);
                this.metaDataHasChanged = true;
            }
            else if (2 == view)
            {
                SetBitMask(ref annotation2Mask, annotated, annotationMask);
                this.metaDataHasChanged = true;
            }
            else if (3 == view)
            {
                SetBitMask(ref annotation3Mask, annotated, annotationMask);
                this.metaDataHasChanged = true;
            }
            else if (4 == view)
            {
                SetBitMask(ref annotation4Mask, annotated, annotationMask);
                this.metaDataHasChanged = true;
            }
        }  // end SetAsAnnotated

        /// <summary>
        /// Any view number other than 1 to 4 reads as 0, the same as nothing displayed.
        /// </summary>
        public int GetDisplayMask(int viewNumber)
        {
            if( 1 == viewNumber)
            {
                return this.view1Mask;
            }
            else if (2 == viewNumber)
            {
                return this.view2Mask;
            }
            else if (3 == viewNumber)
            {
                return this.view3Mask;
            }
            else if (4 == viewNumber)
            {
                return this.view4Mask;
            }
            return 0;
        }

        /// <summary>
        /// Any view number other than 1 to 4 reads as 0, the same as nothing annotated.
        /// </summary>
        public int GetAnnotationMask( int viewNumber )
        {
            if (1 == viewNumber)
            {
                return this.annotation1Mask;
            }
            else if (2 == viewNumber)
            {
                return this.annotation2Mask;
            }
            else if (3 == viewNumber)
            {
                return this.annotation3Mask;
            }
            else if (4 == viewNumber)
            {
                return this.annotation4Mask;
            }
            return 0;
        }

        /// <summary>
        /// Each of these wrappers pairs one drawing bit with SetAsDisplayed.
        /// </summary>
        public void SetTrianglesAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed,DRAW_TRIANGLES);
        }  

        public void SetSpotFeaturesAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_SPOT);
        }

        public void SetContoursAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_CONTOURS);
        }

        public void SetExteriorBoundariesAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_BOUNDARIES);
        }

        public void SetInteriorBoundariesAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_INTERIOR);
        }

        public void SetIslandsAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_ISLANDS);
        }

        public void SetSurfaceElevationsAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_SURFACEELEVATION);
        }

        public void SetSpotElevationsAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_SPOTELEVATION);
        }

        public void SetCrossingSegmentsAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_INVALIDSEGMENTS);
        }

        public void SetBreaklinesAsDisplayed(int view, bool displayed)
        {
            SetAsDisplayed(view, displayed, DRAW_DRAPES);
        }  

        /// <summary>
        /// Each of these wrappers pairs one annotation bit with SetAsAnnotated.
        /// </summary>
        public void SetSpotFeaturesAsAnnotated(int view, bool annotated)
        {
            SetAsAnnotated(view, annotated,ANNOTATE_SPOT);
        }

        public void SetExteriorBoundariesAsAnnotated(int view, bool annotated)
        {
            SetAsAnnotated(view, annotated,ANNOTATE_BOUNDARIES);
        }

        public void SetInteriorBoundariesAsAnnotated(int view, bool annotated)
        {
            SetAsAnnotated(view, annotated,ANNOTATE_INTERIOR );
        }

        public void SetIslandsAsAnnotated(int view, bool annotated)
        {
            SetAsAnnotated(view, annotated, ANNOTATE_ISLANDS);
        }

        public void SetBreaklinesAsAnnotated(int view, bool annotated)
        {
            SetAsAnnotated(view, annotated, ANNOTATE_DRAPES);
        }



        

        /// <summary>
        /// The public read-write properties below are what SaveMetaData serializes into the .tind
        /// file.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public int Uid
        {
            get { return uid; }
            set { uid = value; }
        }

        /// <summary>
        /// Assigning replaces the field directly, without disposing the previous DTM and without
        /// touching the change flags.
        /// </summary>
        public DTM GetDTM
        {
            get { return dtmInput; }
            set { dtmInput = value; }
        }

        public bool SurfaceIsActive
        {
            get { return surfaceIsActive; }
            set { surfaceIsActive = value; }
        }

       
        public int SurfaceType
        {
            get { return surfaceType; }
            set { surfaceType = value; }
        }


        /// <summary>
        /// Settable, so a surface read back from XML carries the value that SaveMetaData wrote,
        /// which is false.
        /// </summary>
        public bool MetaDataHasChanged
        {
            get { return metaDataHasChanged; }
            set { metaDataHasChanged = value; }
        }

        public bool GeometryHasChanged
        {
            get { return geometryDataHasChanged; }
            set { geometryDataHasChanged = value; }
        }

        public double MaximumTriangleLength
        {
            get { return maxTriangleLength; }
            set {  maxTriangleLength = value; }
        }

        public string TriangleColor
        {
            get { return triangleColor; }
            set { triangleColor = value; }
        }
      
        /// <summary>
        /// Null means the bounds are not known; UpdateDTMFeatureCounts fills them from the DTM
        /// range.
        /// </summary>
        public double? MinElevation
        {
            get { return minElevation; }
            set { minElevation = value; }
        }
   
        public double? MaxElevation
        {
            get { return maxElevation; }
            set { maxElevation = value; }
        }
      
        public double? MinNorthing
        {
            get { return minNorthing; }
            set { minNorthing = value; }
        }
      
        public double? MaxNorthing
        {
            get { return maxNorthing; }
            set { maxNorthing = value; }
        }
     
        public double? MinEasting
        {
            get { return minEasting; }
            set { minEasting = value; }
        }
    
        public double? MaxEasting
        {
            get { return maxEasting; }
            set { maxEasting = value; }
        }
      
        public int FeatureRandomCount
        {
            get { return featureRandomCnt; }
            set { featureRandomCnt = value; }
        }
     
        public int FeatureBreaklinesCount
        {
            get { return featureBreaklinesCnt; }
            set { featureBreaklinesCnt = value; }
        }
  
        public int FeatureIslandsCount
        {
            get { return featureIslandsCnt; }
            set { featureIslandsCnt = value; }
        }

        public int FeatureExteriorCount
        {
            get { return featureExteriorCnt; }
            set { featureExteriorCnt = value; }
        }

        public int FeatureInteriorCount
        {
            get { return featureInteriorCnt; }
            set { featureInteriorCnt = value; }
        }
      
        public int TriangleCount
        {
            get { return triangleCnt; }
            set { triangleCnt = value; }
        }
   
        public double TriangulationSecs
        {
            get { return triangulationSecs; }
            set { triangulationSecs = value; }
        }

        /// <summary>
        /// Raw mask access that bypasses SetAsDisplayed, so assigning here does not set the
        /// metadata flag.
        /// </summary>
        public int View1Mask
        {
            get { return view1Mask; }
            set { view1Mask = value; }
        }

        public int View2Mask
        {
            get { return view2Mask; }
            set { view2Mask = value; }
        }

        public int View3Mask
        {
            get { return view3Mask; }
            set { view3Mask = value; }
        }

        public int View4Mask
        {
            get { return view4Mask; }
            set { view4Mask = value; }
        }

        public bool SmoothContours
        {
            get { return smoothContours; }
            set { smoothContours = value; }
        }

        public bool ClipMinorContours
        {
            get { return clipMinorContours; }
            set { clipMinorContours = value; }
        }

        public bool LabelMajorContours
        {
            get { return labelMajorContours; }
            set { labelMajorContours = value; }
        }

        /// <summary>
        /// In degrees; GetContours converts it to the percent slope used for clipping minor
        /// contours.
        /// </summary>
        public double MaximumSlopeAngle
        {
            get { return maxSlopeAngleForContours; }
            set { maxSlopeAngleForContours = value; }
        }

        /// <summary>
        /// Minor contours between majors; zero turns off the slope clipping in BrowseToGetContours.
        /// </summary>
        public double MinorsPerMajor
        {
            get { return minorsPerMajorContour; }
            set { minorsPerMajorContour = value; }
        }

        public double ContourInterval
        {
            get { return contourInterval; }
            set { contourInterval = value; }
        }

        public DTMEdgeOption EdgeOption
        {
            get { return edgeOption; }
            set { edgeOption = value; }
        }

        public double PointToLineTolerance
        {
            get { return pointToLineTolerance; }
            set { pointToLineTolerance = value; }
        }
     
        public double PointToPointTolerance
        {
            get { return pointToPointTolerance; }
            set { pointToPointTolerance = value; }
        }

        /// <summary>
        /// Raw annotation mask access that bypasses SetAsAnnotated and its metadata flag.
        /// </summary>
        public int Annotation1Mask
        {
            get { return annotation1Mask; }
            set { annotation1Mask = value; }
        }

        public int Annotation2Mask
        {
            get { return annotation2Mask; }
            set { annotation2Mask = value; }
        }

        public int Annotation3Mask
        {
            get { return annotation3Mask; }
            set { annotation3Mask = value; }
        }

        public int Annotation4Mask
        {
            get { return annotation4Mask; }
            set { annotation4Mask = value; }
        }

        
        
        public int ContourLabelInterval
        {
            get { return contourLabelInterval; }
            set { contourLabelInterval = value; }
        }

	}
	#endregion
}
