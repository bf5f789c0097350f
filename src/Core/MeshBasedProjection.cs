/*
 * Projects points by looking them up in two loaded meshes, one from lat/lon to projected
 * coordinates and one for the reverse, instead of by formula. Every field this class declares is
 * static, so every instance and every clone shares the meshes, projection system, zone, bounds and
 * PRJ string. SetPrjStr parses a PRJ string to set the system, datum, unit, zone and attributes.
 * LoadFromGeoMesh also captures the lat/lon bounds that the range check and box clamping use.
 */
using System;

namespace WelvaZo.Core
{
public class MeshBasedProjection
    : Projection
{
    private static ProjSys mProjSys = ProjSys.UNKNOWN;
    private static int mZone = 0;
    private static bool mIsZoned = false;
    private static String mPrjStr = "";

    private static Rectangle2Dd mLatLonBounds = default(Rectangle2Dd);
    private static ProjectionMesh mToGeoMesh = new ProjectionMesh();
    private static ProjectionMesh mFromGeoMesh = new ProjectionMesh();


    public MeshBasedProjection()
    {
        SetDefaults();
    }

    public MeshBasedProjection(MeshBasedProjection aProj)
        : base(aProj)
    {
        SetDefaults();
    }

    public void SetProjectionSystem(ProjSys aProjSys)
    {
        mProjSys = aProjSys;
    }

    /// <summary>
    /// The string is kept as given. The parsed system, datum and unit are applied even when parsing
    /// leaves them UNKNOWN, and each parsed attribute goes through SetAttributeValue. A string
    /// without a zone (-1) leaves the previous zone and zoned flag in place.
    /// </summary>
    public void SetPrjStr(String aPrjStr)
    {
        mPrjStr = aPrjStr;

        // parse out the projection string to get the datum and unit types
        ProjSys lProjSys = ProjSys.UNKNOWN;
        Datum lDatum = Datum.UNKNOWN;
        Unit lUnit = Unit.UNKNOWN;
        int lZone = -1;
        ProjAttrValList lParamList = new ProjAttrValList();
                    
        PRJFile.GetProjParamsFromPRJString(aPrjStr, ref lProjSys, 
                                                    ref lDatum, 
												    ref lUnit,
                                                    ref lZone,
                                                    lParamList);


        SetProjectionSystem(lProjSys);
        SetDatum(lDatum);
        SetUnit(lUnit);

        if (lZone != -1)
        {
            mIsZoned = true;
            mZone = lZone;
        }

        foreach(ProjAttrValueType lAttrValue in lParamList)
        {
            SetAttributeValue(lAttrValue.mProjAttr, lAttrValue.mValue);
        }

    }

    public String GetPrjStr()
    {
        return mPrjStr;
    }


    public bool LoadToGeoMesh(String aFilename)
    {
        return mToGeoMesh.Load(aFilename);
    }

    /// <summary>
    /// On success this also records the from-geo mesh's source bounds as the lat/lon limits. A
    /// failed load leaves the old bounds.
    /// </summary>
    public bool LoadFromGeoMesh(String aFilename)
    {
        if (!mFromGeoMesh.Load(aFilename))
            return false;

        mLatLonBounds = mFromGeoMesh.GetSourceMeshBounds();
        return true;
    }

    public bool SaveToGeoMesh(String aFilename)
    {
        return mToGeoMesh.Save(aFilename);
    }

    public bool SaveFromGeoMesh(String aFilename)
    {
        return mFromGeoMesh.Save(aFilename);
    }



    /// <summary>
    /// Any MeshBasedProjection passes the type test, and the rest is left to the base comparison.
    /// The meshes themselves are not compared.
    /// </summary>
    public override bool Equals(Projection aProj)
    {
        // check if the passed projection is the same type of projection
        MeshBasedProjection lProj = aProj as MeshBasedProjection;
        if (null == lProj)
        {
            return false;
        }

        // everything is up to the base class
        return base.Equals(lProj);
    }

    public override Projection Clone()
    {
        return new MeshBasedProjection(this);
    }

    public override ProjSys GetProjectionSystem()
    {
        return mProjSys;
    }


    /// <summary>
    /// For ZONE the stored zone is written out even when no zone was parsed, and the return value
    /// reports whether one was.
    /// </summary>
    public override bool GetAttributeValue(ProjAttr aAttr, // which attribute
                                    ref double aVal)  // returned value
    {
        if (ProjAttr.ZONE == aAttr)
        {
            aVal = mZone;
            return mIsZoned;
        }
        else
        {
            return base.GetAttributeValue(aAttr, ref aVal);
        }
    }

    /// <summary>
    /// Forward and inverse use separate meshes, so each must be loaded for its own direction. The
    /// mesh's own result is returned.
    /// </summary>
    public override bool ProjectPointFromLatLon(ref double aX, ref double aY)
    {
        return mFromGeoMesh.ProjectPoint(ref aX, ref aY, false, false);
    }

    public override bool ProjectPointToLatLon(ref double aX, ref double aY)
    {
        return mToGeoMesh.ProjectPoint(ref aX, ref aY, false, false);
    }

    public override bool IsMeshBasedProjection()
    {
        return true;
    }

    public override bool AreProjectionsThreadSafe()
    {
        return true;
    }

    /// <summary>
    /// The bounds rectangle is tested with longitude as x and latitude as y. Until LoadFromGeoMesh
    /// succeeds, it holds default(Rectangle2Dd).
    /// </summary>
    public override bool CheckCoordinateRange(double aLatitude, // value to be checked
                                       double aLongitude)
    {
        // first do the base class check to make sure the values are valid
        if (!base.CheckCoordinateRange(aLatitude, aLongitude))
            return false;

        // then do a check to see if we are within the limits of the mesh
        return mLatLonBounds.IsPointInRect(aLongitude, aLatitude);
    }

    /// <summary>
    /// Latitudes (south, north) are clamped to the rectangle's Bottom..Top and longitudes (west,
    /// east) to Left..Right, with each edge handled on its own.
    /// </summary>
    public override void ClampLatLonBox(ref double aWest, // Returned clamped west edge
                                 ref double aSouth, // Returned clamped south edge
                                 ref double aEast,  // Returned clamped east edge
                                 ref double aNorth) // Returned clamped north edge
    {
        if (aSouth < mLatLonBounds.Bottom)
            aSouth = mLatLonBounds.Bottom;

        if (aSouth > mLatLonBounds.Top)
            aSouth = mLatLonBounds.Top;

        if (aNorth < mLatLonBounds.Bottom)
            aNorth = mLatLonBounds.Bottom;

        if (aNorth > mLatLonBounds.Top)
            aNorth = mLatLonBounds.Top;

        if (aEast < mLatLonBounds.Left)
            aEast = mLatLonBounds.Left;

        if (aEast > mLatLonBounds.Right)
            aEast = mLatLonBounds.Right;

        if (aWest < mLatLonBounds.Left)
            aWest = mLatLonBounds.Left;

        if (aWest > mLatLonBounds.Right)
            aWest = mLatLonBounds.Right;

    }
}
}
