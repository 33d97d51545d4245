/*
 * Keeps an in-memory ArrayList of Surface objects, filled by deserializing every *.tind file in a
 * directory and re-sorted by case-insensitive name after loading, renaming, copying and optionally
 * adding. Lookups come in two kinds: the Reference methods return the listed instance for in-place
 * changes, while the MetaData methods return a new Surface built from it. Rename, copy and delete
 * keep the list in step with the .tind and .tin files named after each surface, where
 * directoryPath is joined to the name by plain concatenation and so must end with a separator.
 * Transform, Thin and Merge load source DTMs from disk when needed, work on clones, hand a clone
 * of the result to a destination surface, and dispose loaded sources on success. The active
 * surface is a flag on each Surface, which SetActiveSurfaceByName clears on every other surface.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Bentley.Civil.DTM;
using Bentley.Geometry;
using Bentley.Civil;

namespace CyvaRex
{

/// <summary>
/// Orders Surfaces by Name with CaseInsensitiveComparer, so "alpha" sorts before "Beta"; both
/// arguments are cast to Surface, so any other item in the list makes Sort throw.
/// </summary>
public class CompareByName : IComparer
{
	int IComparer.Compare(Object first, Object second)
	{
		Surface f = (Surface)first;
		Surface s = (Surface)second;
		return new CaseInsensitiveComparer().Compare( f.Name, s.Name );
	}
}

public class SurfaceList
{
	/// <summary>
	/// Holds only Surface objects; every method casts its items to Surface without checking.
	/// </summary>
	private System.Collections.ArrayList list = new System.Collections.ArrayList();

	public SurfaceList()
	{
	}

	/// <summary>
	/// Returns false when the directory is missing or any file fails to deserialize, with the
	/// exception message written to the console; the list is sorted only after every file has
	/// loaded.
	/// </summary>
	public bool LoadSurfaceList(string directoryPath)
	{
		Clear();

		try
		{
			string str = "*.tind";
			string[] surfaceNames = Directory.GetFiles(directoryPath, str);
			foreach (string fileName in surfaceNames)
			{
				Surface surface = new Surface();
				System.Xml.Serialization.XmlSerializer s = 
                    new System.Xml.Serialization.XmlSerializer(surface.GetType());
				TextReader r = new StreamReader(fileName);
				// If deserialization throws, the reader is closed and the catch only logs and stops
				// the whole load, leaving the list holding the surfaces read so far.
				try
				{
					surface = (Surface)s.Deserialize(r);
				}
				finally
				{
					r.Close();
				}
                // Any DTM the deserialized object carries is released before the surface is
                // listed.
                if (surface.GetDTM != null)
                {
                    surface.DisposeDTM(false);
                }
				list.Add(surface);
			}
		}
		catch(Exception e)
		{
			string str = e.Message;
			Console.WriteLine("LoadSurfaceList: the XML surface de-serialization process failed: {0}", str);
			return false;
		}
		
		CompareByName c = new CompareByName();		
		list.Sort(c);
		return true;
	}

	/// <summary>
	/// Returns false for an unknown name, otherwise the result of Surface.Save.
	/// </summary>
	public bool SaveSurface(string directoryPath, string surfaceName)
	{
		Surface currentSurface = GetSurfaceReferenceByName(surfaceName);
        if (currentSurface == null)
        {
            return false;
        }
		return currentSurface.Save( directoryPath );
	}

	/// <summary>
	/// Stops at the first failed save, so earlier surfaces are already written and later ones are
	/// not.
	/// </summary>
	public bool SaveSurfaceList(string directoryPath)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface surface = (Surface)list[i];
			bool bStat = surface.Save( directoryPath );
			if (!bStat)
			{
				return false;
			}
		}
		return true;
	}

	public bool IsThereAnActiveSurface( )
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface surface = (Surface)list[i];
			if (surface.SurfaceIsActive)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Builds "surfaceId,featureType,id", for example 3, 1 and 42 give "3,1,42"; the D format
	/// writes the long as plain digits with no group separators.
	/// </summary>
	public void EncodeSurfaceFeatureAndId(ref string value, int surfaceId, int featureType, long id)
	{
		value = string.Format("{0},{1},{2:D}",surfaceId,featureType,id);
	}

	/// <summary>
	/// Inverse of EncodeSurfaceFeatureAndId. It throws on fewer than three fields or non-numeric
	/// text, and ignores any fields after the third, so check with IsSurfaceFeatureAndId first.
	/// </summary>
	public void ParseSurfaceFeatureAndId(ref int surfaceId, ref int featureType, ref long id, string value)
	{
		string[] valueAry = value.Split(',');
		surfaceId = int.Parse( valueAry[0] );
		featureType = int.Parse( valueAry[1] );
		id = long.Parse( valueAry[2] );
	}

	/// <summary>
	/// Runs the same parsing as ParseSurfaceFeatureAndId and turns any exception, including a null
	/// value or too few fields, into false; "3,1,42,x" still passes because a fourth field is never
	/// read.
	/// </summary>
	public bool IsSurfaceFeatureAndId( string value )
	{
		try
		{
			string[] valueAry = value.Split(',');
			int.Parse( valueAry[0] );
			int.Parse( valueAry[1] );
			long.Parse( valueAry[2] );
		}
		catch (Exception e)
		{
			string exMsg = e.Message;		// Parse exception
			return false;
		}
		return true;
	}

	/// <summary>
	/// The outputs are reset first, so a caller sees null and 0 when the point list is empty or the
	/// name is unknown. The profile is taken from a copy made by GetSurfaceMetaDataByName, and
	/// inPoints must hold boxed DPoint3d values or the cast throws.
	/// </summary>
	public void GetProfile( ref DTMDrapedLinearElement nSection, ref double maxElevation, 
			string directoryPath, string surfaceName, ref ArrayList inPoints ) 
	{
		nSection = null;
		maxElevation = 0;

		if( inPoints.Count == 0 )
		{
			return;
		}

		Surface s = GetSurfaceMetaDataByName(surfaceName);
        if (s == null)
        {
            return;
        }

        DPoint3d[] ary = new DPoint3d[inPoints.Count];
        for (int i = 0; i < inPoints.Count; i++)
        {
            ary[i] = (DPoint3d)inPoints[i];
        }

        s.GetProfile( ref nSection, ref maxElevation, directoryPath, ary);
	}

	/// <summary>
	/// Uses the first surface whose name matches exactly (case-sensitive) and returns
	/// NULL_ELEVATION when none does.
	/// </summary>
	public double GetElevationFromSurface(string directoryPath, string surfaceName, double x, double y)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == surfaceName)
			{
				return s.DrapeToGetElevation(directoryPath, x, y);
			}
		}
		return SurfaceConstants.NULL_ELEVATION;
	}
   	/// <summary>
   	/// Drapes on the first surface flagged active, or returns NULL_ELEVATION when no surface is
   	/// active.
   	/// </summary>
   	public double GetElevationFromActiveSurface(string directoryPath, double x, double y)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
            if (s.SurfaceIsActive)
            {
                return s.DrapeToGetElevation(directoryPath, x, y);
            }
		}
		return SurfaceConstants.NULL_ELEVATION;
	}
	
	/// <summary>
	/// True as soon as any surface reports changed metadata or geometry.
	/// </summary>
	public bool Changed()
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.MetaDataHasChanged || s.GeometryHasChanged) 
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only empties the list; no DTM is disposed and no file is touched.
	/// </summary>
	public void Clear()
	{
		list.Clear();
	}

	/// <summary>
	/// Acts on the first surface with this name only. Its DTM and spot elevation file are always
	/// removed, and the .tin is deleted in both modes. When deleteSurfaceContentsOnly is false, the
	/// surface also leaves the list and its .tind is deleted. Removing the item during the loop is
	/// harmless because the loop always breaks right after.
	/// </summary>
	public void DeleteSurfaceByName(string directoryPath, string name, bool deleteSurfaceContentsOnly)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == name)
			{
                if (s.GetDTM != null)
                {
                    s.DisposeDTM(true);
                }
                s.DeleteSpotElevationFile( directoryPath );

				if (!deleteSurfaceContentsOnly)
				{
					list.Remove( s );
					string fileName = directoryPath + s.Name + ".tind";
					if( File.Exists( fileName ) )
					{
						try
						{
							File.Delete( fileName );
						}
						catch (Exception e)
						{
							string str = e.Message;
							Console.WriteLine( "DeleteSurfaceByName: the file delete process failed: {0}", str );
						}
					}
				}

				string tinFileName = directoryPath + s.Name + ".tin";
				if( File.Exists( tinFileName ) )
				{
					try
					{
						File.Delete( tinFileName );
					}
					catch (Exception e)
					{
						string str = e.Message;
						Console.WriteLine( "DeleteSurfaceByName: the file delete process failed: {0}", str );
						// A failed .tin delete exits without resetting the geometry variables, so
						// the surface keeps its geometry state.
						break;
					}
					s.ResetSurfaceGeometryVariables();
				}

				break;
			}
		}
		
	}
	
	/// <summary>
	/// An unknown name leaves every flag unchanged. The named surface is marked as having changed
	/// metadata even if it was already active, and a previously active surface is marked changed as
	/// it is switched off.
	/// </summary>
	public void SetActiveSurfaceByName(string name)
	{
		if (!DoesSurfaceNameExist( name ) )
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == name)
			{
				s.SurfaceIsActive = true;
				SetMetaDataChangedBySurface( name, true );
			}
			else
			{
				if (s.SurfaceIsActive)
				{
					SetMetaDataChangedBySurface( s.Name, true );
				}
				s.SurfaceIsActive = false;
			}
		}
	}

	/// <summary>
	/// Returns an empty string for any feature type not listed.
	/// </summary>
	public string GetDescriptiveFeatureText(int featureType)
	{
		string featureText = "";
		if (featureType == (int)Surface.FeatureType.RandomSpot)
		{
			featureText = "Random Spot";
		}
		else if (featureType == (int)Surface.FeatureType.BreakLine)
		{
			featureText = "Breakline";
		}
		else if (featureType == (int)Surface.FeatureType.Island)
		{
			featureText = "Island";
		}
		else if (featureType == (int)Surface.FeatureType.ExteriorBoundary)
		{
			featureText = "Exterior Boundary";
		}
		else if (featureType == (int)Surface.FeatureType.HoleBoundary)
		{
			featureText = "Interior Boundary";
		}
		return featureText;
	}

	/// <summary>
	/// Returns false when newName is already taken, which includes renaming to the same name. If
	/// oldName is not found, nothing changes and true is returned. The new .tind is written before
	/// the old one is deleted, so a failed delete leaves both files and only logs.
	/// </summary>
	public bool RenameSurfaceByName(string directoryPath, string newName, string newDescription, string oldName)
	{
		if (DoesSurfaceNameExist(newName))
		{
			return false;
		}

		bool retVal = true;
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == oldName)
			{
				s.Name = newName;
				s.Description = newDescription;
				
				s.SaveMetaData( directoryPath + newName + ".tind" );

				string oldFileName = directoryPath + oldName + ".tind";
				if( File.Exists( oldFileName ) )
				{
					try
					{
						File.Delete( oldFileName );
					}
					catch (Exception e)
					{
						string str = e.Message;
						Console.WriteLine( "The file delete process failed: {0}", str );
					}
				}

				oldFileName = directoryPath + oldName + ".tin";
				string newFileName = directoryPath + newName + ".tin";
				if( File.Exists( oldFileName ) )
				{
					try
					{
						// A failed move is logged and false is returned, since the surface then
						// has no .tin under its new name.
						File.Move( oldFileName, newFileName );
					}
					catch (Exception e)
					{
						string str = e.Message;
						Console.WriteLine( "RenameSurfaceByName: the file move process failed: {0}", str );
						retVal = false;
					}
				}

				CompareByName c = new CompareByName();		
				list.Sort(c);
			}
		}
		return retVal;
	}

	/// <summary>
	/// Returns false when newName is taken, when oldName is not found, or when the .tin copy fails;
	/// in the last case the new surface is never added.
	/// </summary>
	public bool CopySurfaceByName(string directoryPath, string newName, string newDescription, string oldName)
	{
		if (DoesSurfaceNameExist(newName))
		{
			return false;
		}

		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == oldName)
			{
				// The copy gets the next free uid, starts inactive, and is marked as having
				// changed metadata so it is saved; its DTM is a clone and does not share the
				// source's in-memory object.
				Surface newSurface = new Surface( s );
				newSurface.Name = newName;
				newSurface.Description = newDescription;
				newSurface.MetaDataHasChanged = true;
				newSurface.SurfaceIsActive = false;
				newSurface.Uid = GetSurfaceUid();
                if (s.GetDTM != null)
                {
                    newSurface.GetDTM = s.GetDTM.Clone();
                }

				string oldFileName = directoryPath + oldName + ".tin";
				if( File.Exists( oldFileName ) )
				{
					string newFileName = directoryPath + newName + ".tin";
					try
					{
						// Overwrite is true, so any existing .tin under the new name is replaced.
						File.Copy( oldFileName, newFileName, true );
					}
					catch (Exception e)
					{
						string str = e.Message;
						Console.WriteLine( "CopySurfaceByName: the file copy process failed: {0}", str );
						return false;
					}
				}

				list.Add( newSurface );
				
				CompareByName c = new CompareByName();		
				list.Sort(c);

				return true;
			}
		}
		return false;
	}

	public int GetSurfaceCount()
	{
		return list.Count;
	}

	/// <summary>
	/// Returns a new Surface built from the stored one, not the listed instance; use
	/// GetSurfaceReferenceByName to change a listed surface.
	/// </summary>
	public Surface GetSurfaceMetaDataByName(string name)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == name)
			{
				return new Surface( s );
			}
		}
		return null;
	}

	public Surface GetSurfaceMetaDataByUID(int uid)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Uid == uid)
			{
				return new Surface( s );
			}
		}
		return null;
	}

	/// <summary>
	/// Accepts 0 through Count-1; with three surfaces, index 3 or -1 returns null.
	/// </summary>
	public Surface GetSurfaceMetaDataByIndex(int i)
	{
		if (i < 0 || i > (list.Count-1))
		{
			return null;
		}
		return new Surface( (Surface)list[i] );
	}

	/// <summary>
	/// Returns the first active surface itself, or null when none is active.
	/// </summary>
	public Surface GetActiveSurfaceReference()
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.SurfaceIsActive )
			{
				return s;
			}
		}
		return null;
	}

	public string GetActiveSurfaceName()
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.SurfaceIsActive )
			{
				return s.Name;
			}
		}
		return null;
	}

	public Surface GetSurfaceReferenceByUID(int uid)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Uid == uid)
			{
				return s;
			}
		}
		return null;
	}

	public Surface GetSurfaceReferenceByName(string name)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == name)
			{
				return s;
			}
		}
		return null;
	}

	public Surface GetSurfaceReferenceByIndex(int i)
	{
		if (i < 0 || i > (list.Count-1))
		{
			return null;
		}
		return (Surface)list[i];
	}

	/// <summary>
	/// Names are compared with ==, which is ordinal and case-sensitive, unlike the sort order.
	/// </summary>
	public bool DoesSurfaceNameExist(string name)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The name is not checked for duplicates here. The first surface added to an empty list
	/// becomes active. Without sortTheList the surface stays appended at the end until a later
	/// sort.
	/// </summary>
	public void AddSurface(string name, string description, string triangleColor, float maxTriangleLength, 
		int surfaceType, double ptToPtTolerance, double ptToLineTolerance, 
		DTMEdgeOption edgeOption, double contourInterval,
		int contourLabelInterval, bool smoothContours, bool clipContours,
		double maximumSlopeAngle, bool sortTheList)
	{
		int uid = GetSurfaceUid();
		Surface s = new Surface( uid, name, description, triangleColor, maxTriangleLength,
			surfaceType, ptToPtTolerance, ptToLineTolerance,
			edgeOption, contourInterval, contourLabelInterval,
			smoothContours, clipContours, maximumSlopeAngle, true );
		list.Add( s );
		if (list.Count == 1)
		{
            s.SurfaceIsActive = true;
		}
		if (sortTheList)
		{
			CompareByName c = new CompareByName();		
			list.Sort(c);
		}
	}

	/// <summary>
	/// One more than the largest uid in the list: an empty list gives 1, and uids 2 and 7 give 8;
	/// gaps are never reused.
	/// </summary>
	private int GetSurfaceUid()
	{
		int uid = 0;
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Uid > uid)
			{
				uid = s.Uid;
			}
		}
		uid = uid + 1;
		return uid;
	}
	
	/// <summary>
	/// Sets the flag on the first surface with this name only.
	/// </summary>
	private void SetMetaDataChangedBySurface(string name, bool flag)
	{
		for (int i = 0; i < list.Count; i++)
		{
			Surface s = (Surface)list[i];
			if (s.Name == name)
			{
				s.MetaDataHasChanged = flag;
				return;
			}
		}
	}

	/// <summary>
	/// The second surface receives a transformed clone of the first surface's DTM and its .tin is
	/// written at once; only GeometryHasChanged is set, not MetaDataHasChanged. On an exception,
	/// error holds the message and false is returned.
	/// </summary>
	public bool Transform(ref string error, string firstName, string secondName, string directoryPath, DTransform3d transform)
	{
		DTM dtm1 = null;
		DTM newDTM = null;
		bool dontKeepDTMInMemory = false;
		error = "";

        Surface firstSurfRef = GetSurfaceReferenceByName(firstName);
        if (firstSurfRef == null)
        {
            return false;
        }
        Surface secondSurfRef = GetSurfaceReferenceByName(secondName);
        if (secondSurfRef == null)
        {
            return false;
        }

        dtm1 = firstSurfRef.GetDTM;
        // The returned flag decides whether the first surface's DTM is disposed at the end.
        dontKeepDTMInMemory = firstSurfRef.LoadDTMFromDiskIfNecessary(ref dtm1, directoryPath + firstName + ".tin");
        if (dtm1 == null)
        {
            return false;
        }

		try
		{
            newDTM = dtm1.Clone();
            newDTM.Transform(transform);
            secondSurfRef.GetDTM = newDTM.Clone();
            newDTM.Dispose();

            secondSurfRef.GeometryHasChanged = true;
            string fileName = directoryPath + secondSurfRef.Name + ".tin"; 
            secondSurfRef.SaveDTMData(fileName);
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }
        if (dontKeepDTMInMemory)
        {
            firstSurfRef.DisposeDTM(false);
        }
        return true;
    }

	/// <summary>
	/// Filters a clone of the source DTM, reports point counts before and after through the ref
	/// parameters, and gives a clone of the result to the destination with both change flags set.
	/// When bTriangulate is true, the triangulation result becomes the return value and fills
	/// error.
	/// </summary>
	public bool Thin(ref string error, ref int originalPoints, ref int destinationPoints, 
		string firstName, string destinationName, double heightTolerance,
		int maxDivisions, int minPoints, double tileLegLength, 
		string directoryPath, bool bTriangulate)
	{
		DTM dtm1 = null;
		DTM newDTM = null;
		bool dontKeepDTMInMemory = false;
		error = "";
		originalPoints = 0;
		destinationPoints = 0;

        Surface firstSurfRef = GetSurfaceReferenceByName(firstName);
        if (firstSurfRef == null)
        {
            return false;
        }
        Surface destinationSurfRef = GetSurfaceReferenceByName(destinationName);
        if (destinationSurfRef == null)
        {
            return false;
        }

        dtm1 = firstSurfRef.GetDTM;
        dontKeepDTMInMemory = firstSurfRef.LoadDTMFromDiskIfNecessary(ref dtm1, directoryPath + firstName + ".tin");
        if (dtm1 == null)
        {
            return false;
        }

		try
		{
            newDTM = dtm1.Clone();
        }
        catch (Exception e)
        {
            error = e.Message;
            return false;
        }

        bool returnValue = true;
        FilterResult result;
		try
		{
			TileFilterCriteria filter = new TileFilterCriteria();
			// minPoints is passed as MaxTilePoints and maxDivisions as MaxTileDivide.
			filter.MaxTileDivide = maxDivisions;
			filter.MaxTilePoints = minPoints;	
			filter.TileLength = tileLegLength;
			filter.ZTolerance = heightTolerance;
			result = newDTM.TileFilterSinglePointGroupSpots( filter );
			originalPoints = result.NumPointsBefore;
			destinationPoints = result.NumPointsAfter;
			
			destinationSurfRef.GetDTM = newDTM.Clone();
			newDTM.Dispose();

			destinationSurfRef.MetaDataHasChanged = true;
			destinationSurfRef.GeometryHasChanged = true;

			if (bTriangulate)
			{
				returnValue = destinationSurfRef.Triangulate( ref error, directoryPath );
			}
		}
		catch (Exception e)
		{
			error = e.Message;
			return false;
		}
        if (dontKeepDTMInMemory)
        {
            firstSurfRef.DisposeDTM(false);
        }
        return returnValue;
    }

    /// <summary>
    /// Merges the first DTM into a clone of the second and gives a clone of the result to the
    /// destination; unlike Transform, nothing is written to disk here.
    /// </summary>
    public bool Merge(ref string error, string firstName, string secondName, string destinationName, string directoryPath)
	{
		DTM dtm1, dtm2;
		DTM newDTM = null;
		bool dontKeepDTMInMemory = false;
		bool dontKeepDTMInMemory2 = false;
		error = "";

		Surface firstSurfRef = GetSurfaceReferenceByName(firstName);
		if (firstSurfRef == null)
		{
			return false;
		}
		Surface secondSurfRef = GetSurfaceReferenceByName(secondName);
		if (secondSurfRef == null)
		{
			return false;
		}
		Surface destinationSurfRef = GetSurfaceReferenceByName(destinationName);
		if (destinationSurfRef == null)
		{
			return false;
		}

		dtm1 = firstSurfRef.GetDTM;
		dtm2 = secondSurfRef.GetDTM;
		dontKeepDTMInMemory = firstSurfRef.LoadDTMFromDiskIfNecessary(ref dtm1, directoryPath + firstName + ".tin");
		if (dtm1 == null)
		{
			return false;
		}
		dontKeepDTMInMemory2 = secondSurfRef.LoadDTMFromDiskIfNecessary(ref dtm2, directoryPath + secondName + ".tin");
		// If the second DTM cannot be loaded, the first is disposed when it was loaded here,
		// before returning false.
		if (dtm2 == null)
		{
			if (dontKeepDTMInMemory)
			{
				firstSurfRef.DisposeDTM(false);
			}
			return false;
		}

		try
		{
			newDTM = dtm2.Clone();
		}
		catch (Exception e)
		{
			error = e.Message;
			return false;
		}

		try
		{
			newDTM.Merge( dtm1 );
			destinationSurfRef.GetDTM = newDTM.Clone();
			newDTM.Dispose();
			destinationSurfRef.MetaDataHasChanged = true;
			destinationSurfRef.GeometryHasChanged = true;
		}
		catch (Exception e)
		{
			error = e.Message;
			return false;
		}
		if (dontKeepDTMInMemory)
		{
			firstSurfRef.DisposeDTM(false);
		}
		if (dontKeepDTMInMemory2)
		{
			secondSurfRef.DisposeDTM(false);
		}
		return true;
	}
}
}
