/*
 * Holds the shared conic-projection parameters in a fixed-size array indexed by ProjParm, with
 * typed getters, virtual setters and a generic attribute interface keyed by ProjAttr. Every
 * constructor and setter sets the protected mDirty flag to true; this class never clears it.
 * Angles are stored in packed DMS form: the attribute methods convert at the boundary, while the
 * typed accessors pass the packed value through unchanged. Equality checks angles and offsets with
 * tolerances, then defers to the base class.
 */
using System;

namespace WelvaZo.Core
{
    public abstract class ConicProjection : Projection
    {
        protected bool mDirty;
        /// <summary>
        /// One slot per ProjParm value, cast to int; allocating MAX_PROJ_PARAMS slots up front lets
        /// any setter write before the others have run.
        /// </summary>
        protected double[] mProjParams;

        /// <summary>
        /// All parameters stay 0 from array allocation, so a semi-major axis read through
        /// GetAttributeValue falls back to 6367000.0.
        /// </summary>
        public ConicProjection() : base(Datum.DATUM_WGS84, Unit.METERS)
        {
            mDirty = true;

            mProjParams = new double[(int)ProjParm.MAX_PROJ_PARAMS];
        }

        public ConicProjection(double aSemiMajorAxis, double aSemiMinorAxis,
      double aCentralMeridian, double aOriginLatitude,
      double aFalseEasting, double aFalseNorthing,
      Datum aDatum, Unit aUnit) : base(aDatum, aUnit)
        {

            mDirty = true;
            mProjParams = new double[(int)ProjParm.MAX_PROJ_PARAMS];


            for (int i = 0; i < (int)ProjParm.MAX_PROJ_PARAMS; i++)

				mProjParams[i] = 0;

			// The setters are virtual, so a subclass override runs here, before that subclass's
			// own constructor body.
			SetSemiMajorAxis(aSemiMajorAxis);
			SetSemiMinorAxis(aSemiMinorAxis);
			SetCentralMeridian(aCentralMeridian);
			SetOriginLatitude(aOriginLatitude);
			SetFalseEasting(aFalseEasting);
			SetFalseNorthing(aFalseNorthing);

		}

		/// <summary>
		/// Values are copied through the getters in their stored packed form, with no DMS
		/// conversion.
		/// </summary>
		public ConicProjection(ConicProjection aProj) : base(aProj)
		{
			mDirty = true;
			mProjParams = new double[(int)ProjParm.MAX_PROJ_PARAMS];


			SetSemiMajorAxis(aProj.GetSemiMajorAxis());
			SetSemiMinorAxis(aProj.GetSemiMinorAxis());
			SetCentralMeridian(aProj.GetCentralMeridian());
			SetOriginLatitude(aProj.GetOriginLatitude());
			SetFalseEasting(aProj.GetFalseEasting());
			SetFalseNorthing(aProj.GetFalseNorthing());

		}


		public double GetSemiMajorAxis()
		{
			return mProjParams[(int)ProjParm.SEMI_MAJOR_AXIS];
		}

		public double GetSemiMinorAxis()
		{
			return mProjParams[(int)ProjParm.SEMI_MINOR_AXIS];
		}

		public double GetCentralMeridian()
		{
			return mProjParams[(int)ProjParm.CENTRAL_MERIDIAN];
		}

		public double GetOriginLatitude()
		{
			return mProjParams[(int)ProjParm.ORIGIN_LATITUDE];
		}

		public double GetFalseEasting()
		{
			return mProjParams[(int)ProjParm.FALSE_EASTING];
		}

		public double GetFalseNorthing()
		{
			return mProjParams[(int)ProjParm.FALSE_NORTHING];
		}

		public virtual void SetSemiMajorAxis(double aSemiMajorAxis)
		{
			mProjParams[(int)ProjParm.SEMI_MAJOR_AXIS] = aSemiMajorAxis;
			mDirty = true;
		}

		public virtual void SetSemiMinorAxis(double aSemiMinorAxis)
		{
			mProjParams[(int)ProjParm.SEMI_MINOR_AXIS] = aSemiMinorAxis;
			mDirty = true;
		}

        public virtual void SetCentralMeridian(double aCentralMeridian)
        {
            mProjParams[(int)ProjParm.CENTRAL_MERIDIAN] = aCentralMeridian;
            mDirty = true;
        }

        public virtual void SetOriginLatitude(double aOriginLat)
        {
            mProjParams[(int)ProjParm.ORIGIN_LATITUDE] = aOriginLat;
            mDirty = true;
        }

        public virtual void SetFalseEasting(double aFalseEasting)
        {
            mProjParams[(int)ProjParm.FALSE_EASTING] = aFalseEasting;
            mDirty = true;
        }

        public virtual void SetFalseNorthing(double aFalseNorthing)
        {
            mProjParams[(int)ProjParm.FALSE_NORTHING] = aFalseNorthing;
            mDirty = true;
        }

        /// <summary>
        /// Semi-major and semi-minor axes are not compared in this method.
        /// </summary>
        public override bool Equals(Projection aProj)
        {
            ConicProjection pROJ = aProj as ConicProjection;
            if (pROJ == null)
                return false;


            // Angles use a 0.00001 tolerance and eastings or northings use 0.1, with the fourth
            // argument true for the angles and false for the offsets.
            if (!AreValuesClose(GetCentralMeridian(), pROJ.GetCentralMeridian(), 0.00001, true))
                return(false);
			
			if (!AreValuesClose(GetOriginLatitude(), pROJ.GetOriginLatitude(), 0.00001, true))
				return(false);
			
			if (!AreValuesClose(GetFalseEasting(), pROJ.GetFalseEasting(), 0.1, false))
				return(false);
			
			if (!AreValuesClose(GetFalseNorthing(), pROJ.GetFalseNorthing(), 0.1, false))
				return(false);
			
			// Reached only when all four checks pass.
			return(base.Equals(pROJ));
			
		}
		
		public override bool GetAttributeValue(ProjAttr aAttr, ref double aVal)
		{
			switch (aAttr)
			{
				case ProjAttr.SEMI_MAJOR_AXIS:
					aVal = GetSemiMajorAxis();

                    // Default to something close to being spherical for conic projections
                    if (0.0 == aVal)
						aVal = 6367000.0;

					return(true);

				case ProjAttr.SEMI_MINOR_AXIS:
					aVal = GetSemiMinorAxis();
					return(true);

				case ProjAttr.CENTRAL_MERIDIAN:
					// The stored packed DMS angle is converted to a plain double for callers.
					aVal = PackedDMSToDouble(GetCentralMeridian());
					return(true);

				case ProjAttr.ORIGIN_LATITUDE:
					aVal = PackedDMSToDouble(GetOriginLatitude());
					return(true);

				case ProjAttr.FALSE_EASTING:
					aVal = GetFalseEasting();
					return(true);

				case ProjAttr.FALSE_NORTHING:
					aVal = GetFalseNorthing();
					return(true);

			}
			// Attributes not handled above go to the base class, whose result reports whether it
			// handled them.
			return(base.GetAttributeValue(aAttr, ref aVal));
		}

		public override bool SetAttributeValue(ProjAttr aAttr, double aVal)
        {
            switch (aAttr)
			{
				case ProjAttr.SEMI_MAJOR_AXIS:
					SetSemiMajorAxis(aVal);
					return(true);

				case ProjAttr.SEMI_MINOR_AXIS:
					SetSemiMinorAxis(aVal);
					return(true);

				case ProjAttr.CENTRAL_MERIDIAN:
					// Plain doubles are converted to packed DMS before storage, mirroring
					// GetAttributeValue so a set followed by a get round-trips through the
					// conversion.
					SetCentralMeridian(DoubleToPackedDMS(aVal));
					return(true);

				case ProjAttr.ORIGIN_LATITUDE:
					SetOriginLatitude(DoubleToPackedDMS(aVal));
					return(true);

				case ProjAttr.FALSE_EASTING:
					SetFalseEasting(aVal);
					return(true);

				case ProjAttr.FALSE_NORTHING:
					SetFalseNorthing(aVal);
					return(true);

			}
			// Unmatched attributes are delegated, so a false result comes only from the base
			// class.
			return(base.SetAttributeValue(aAttr, aVal));
		}



	}
}
