/*
 * Wraps one SQLite connection to a GeoPackage file. CreateDatabase builds a new file with the
 * metadata tables and the three default spatial reference rows, and Open attaches to an existing
 * file. The reading and writing methods run their statements through CreateCommand, ExecuteScalar
 * and ExecuteNonQuery, all of which need that open connection. Writers build on each other:
 * AddSpatialRef yields the srs id, then a gpkg_contents row and a feature or tile table are added,
 * and then rows are added. Geometry blobs are a GeoPackage header followed by WKB, parsed and
 * produced by the two header helpers.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;

using Mono.Data.Sqlite;

namespace WelvaZo.Core
{
	/// <summary>
	/// Reads and writes the OGC GeoPackage tables (gpkg_contents, gpkg_spatial_ref_sys,
	/// gpkg_geometry_columns, gpkg_tile_matrix_set, gpkg_tile_matrix) and the feature and tile
	/// tables they describe. Values always go in as SQL parameters; table and column names are
	/// quoted.
	/// </summary>
	public class GeoPackageDatabase
	{
		/// <summary>
		/// Vector maps from data_type "features", Raster from "tiles"; any other data_type stays
		/// Unknown.
		/// </summary>
		public enum TableGeometryType { Unknown, Vector, Raster }

		public enum AttributeDataType { String, Integer, Real }

		/// <summary>
		/// One gpkg_contents entry as listed by GetTableList.
		/// </summary>
		public class TableInfo
		{
			public string mName = "";
			public TableGeometryType mType = TableGeometryType.Unknown;
		}

		public class TableInfoList : ListEx<TableInfo>
		{
		}

		/// <summary>
		/// mSrsID stays -1 and mBounds keeps its prior value when GetLayerInfo cannot fill them.
		/// </summary>
		public class LayerInfo
		{
			public int mSrsID = -1;
			public Rectangle2Dd mBounds;
		}

		public class SpatialRefInfo
		{
			public int mSrsID = -1;
			public string mOrganization = "";
			public int mOrgCoordSysID = -1;
			public string mDefinition = "";
		}

		/// <summary>
		/// mWidth matters only for String columns, where it becomes the TEXT length in GetSqlType.
		/// </summary>
		public class AttributeType
		{
			public string mName = "";
			public int mWidth = 0;
			public AttributeDataType mDataType = AttributeDataType.String;

			// Integer if the value parses as one, else real, else a string as wide as the value.
			public void SetTypeFromValue(string aValue)
			{
				// For example, "42" becomes Integer with width 2, "3.5" becomes Real, and "abc"
				// becomes String with width 3. Null and "" fail both parses and give a String of
				// width 0, so GetSqlType writes plain TEXT.
				long lInt;
				double lReal;
				aValue = aValue ?? "";
				mWidth = aValue.Length;
				if (long.TryParse(aValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out lInt))
					mDataType = AttributeDataType.Integer;
				else if (double.TryParse(aValue, NumberStyles.Float, CultureInfo.InvariantCulture, out lReal))
					mDataType = AttributeDataType.Real;
				else
					mDataType = AttributeDataType.String;
			}

			public string GetSqlType()
			{
				// For example, a String of width 3 gives "TEXT(3)", while width 0 gives "TEXT".
				switch (mDataType)
				{
				case AttributeDataType.Integer: return "INTEGER";
				case AttributeDataType.Real: return "DOUBLE";
				default: return mWidth > 0 ? String.Format("TEXT({0})", mWidth) : "TEXT";
				}
			}
		}

		public class AttributeTypeList : ListEx<AttributeType>
		{
			// the entry with the same name (ignoring case), or null
			public AttributeType GetSimilar(AttributeType aType)
			{
				// A linear scan that returns the first match; AddFeatureData uses it to test
				// whether a cleaned attribute name is an existing column.
				foreach (AttributeType lType in this)
				{
					if (String.Compare(lType.mName, aType.mName, true) == 0)
						return lType;
				}
				return null;
			}
		}

		/// <summary>
		/// The header in front of the WKB of every GeoPackage geometry blob.
		/// </summary>
		public class GeoPackageBinaryHeader
		{
			/// <summary>
			/// In mFlags, bit 0 is the byte order, bits 1 to 3 are the envelope code and 0x10 marks
			/// an empty geometry.
			/// </summary>
			public byte mVersion;
			public byte mFlags;
			public int mSrsID;
			/// <summary>
			/// mEnvelope starts empty and holds 0, 4, 6 or 8 doubles depending on the envelope
			/// code.
			/// </summary>
			public double[] mEnvelope = new double[0];

			public bool IsEmpty() { return (mFlags & 0x10) != 0; }
		}

		public const int ApplicationID = 0x47504B47; // "GPKG"
		public const int UserVersion = 10200;        // GeoPackage 1.2

		public GeoPackageDatabase()
		{
			mConnection = null;
		}

		/// <summary>
		/// Opens an existing file; refused (false) unless it is SQLite with a gpkg_contents table.
		/// </summary>
		public bool Open(string aFilename)
		{
			// Closing first releases any earlier connection, so calling Open twice does not leak
			// it.
			Close();
			try
			{
				if (!FileSysUtils.FileExists(aFilename))
					return false;
				mConnection = new SqliteConnection("Data Source=" + aFilename + ";Version=3");
				mConnection.Open();
				// The file counts as a GeoPackage only when exactly one table named gpkg_contents
				// exists. Any other result falls through to Close, and the method returns false.
				if (Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@p0", "gpkg_contents")) == 1)
					return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			Close();
			return false;
		}

		public void Close()
		{
			if (mConnection != null)
			{
				mConnection.Close();
				mConnection.Dispose();
				mConnection = null;
			}
		}

		/// <summary>
		/// Creates a new, empty GeoPackage with the required tables, replacing any existing file.
		/// </summary>
		public static bool CreateDatabase(string aFilename)
		{
			GeoPackageDatabase lDB = new GeoPackageDatabase();
			try
			{
				// Any existing file is removed first, so the schema is always created from
				// scratch.
				FileSysUtils.DeleteFile(aFilename);
				lDB.mConnection = new SqliteConnection("Data Source=" + aFilename + ";Version=3");
				lDB.mConnection.Open();
				// Several statements are sent in one command text, and the same holds for the
				// schema below.
				lDB.ExecuteNonQuery(String.Format("PRAGMA application_id={0}; PRAGMA user_version={1};", ApplicationID, UserVersion));
				lDB.ExecuteNonQuery(
					"CREATE TABLE gpkg_spatial_ref_sys (srs_name TEXT NOT NULL, srs_id INTEGER PRIMARY KEY, organization TEXT NOT NULL, " +
					"organization_coordsys_id INTEGER NOT NULL, definition TEXT NOT NULL, description TEXT);" +
					"CREATE TABLE gpkg_contents (table_name TEXT NOT NULL PRIMARY KEY, data_type TEXT NOT NULL, identifier TEXT UNIQUE, " +
					"description TEXT DEFAULT '', last_change DATETIME NOT NULL DEFAULT (strftime('%Y-%m-%dT%H:%M:%fZ','now')), " +
					"min_x DOUBLE, min_y DOUBLE, max_x DOUBLE, max_y DOUBLE, srs_id INTEGER, " +
					"CONSTRAINT fk_gc_r_srs_id FOREIGN KEY (srs_id) REFERENCES gpkg_spatial_ref_sys(srs_id));" +
					"CREATE TABLE gpkg_geometry_columns (table_name TEXT NOT NULL, column_name TEXT NOT NULL, geometry_type_name TEXT NOT NULL, " +
					"srs_id INTEGER NOT NULL, z TINYINT NOT NULL, m TINYINT NOT NULL, CONSTRAINT pk_geom_cols PRIMARY KEY (table_name, column_name), " +
					"CONSTRAINT fk_gc_tn FOREIGN KEY (table_name) REFERENCES gpkg_contents(table_name), " +
					"CONSTRAINT fk_gc_srs FOREIGN KEY (srs_id) REFERENCES gpkg_spatial_ref_sys (srs_id));" +
					"CREATE TABLE gpkg_tile_matrix_set (table_name TEXT NOT NULL PRIMARY KEY, srs_id INTEGER NOT NULL, min_x DOUBLE NOT NULL, " +
					"min_y DOUBLE NOT NULL, max_x DOUBLE NOT NULL, max_y DOUBLE NOT NULL, " +
					"CONSTRAINT fk_gtms_table_name FOREIGN KEY (table_name) REFERENCES gpkg_contents(table_name), " +
					"CONSTRAINT fk_gtms_srs FOREIGN KEY (srs_id) REFERENCES gpkg_spatial_ref_sys (srs_id));" +
					"CREATE TABLE gpkg_tile_matrix (table_name TEXT NOT NULL, zoom_level INTEGER NOT NULL, matrix_width INTEGER NOT NULL, " +
					"matrix_height INTEGER NOT NULL, tile_width INTEGER NOT NULL, tile_height INTEGER NOT NULL, pixel_x_size DOUBLE NOT NULL, " +
					"pixel_y_size DOUBLE NOT NULL, CONSTRAINT pk_ttm PRIMARY KEY (table_name, zoom_level), " +
					"CONSTRAINT fk_tmm_table_name FOREIGN KEY (table_name) REFERENCES gpkg_contents(table_name));");

				// the three definitions the standard requires
				const string lSql = "INSERT INTO gpkg_spatial_ref_sys VALUES (@p0, @p1, @p2, @p3, @p4, @p5)";
				// The srs ids -1, 0 and 4326 are the fixed entries. AddSpatialRef later picks ids
				// from 100000 upward for projections without an EPSG code.
				lDB.ExecuteNonQuery(lSql, "Undefined cartesian SRS", -1, "NONE", -1, "undefined", "undefined cartesian coordinate reference system");
				lDB.ExecuteNonQuery(lSql, "Undefined geographic SRS", 0, "NONE", 0, "undefined", "undefined geographic coordinate reference system");
				Projection lWgs84 = EpsgCodeMapper.GetProjFromEpsgCode(EpsgCodeMapper.LatLonWGS84);
				// When the mapper gives no projection, the definition is stored as "undefined";
				// GetProjection then ignores the WKT for that row.
				lDB.ExecuteNonQuery(lSql, "WGS 84 geodetic", 4326, "EPSG", 4326, lWgs84 != null ? lWgs84.GetWktString() : "undefined", "longitude/latitude coordinates in decimal degrees on the WGS 84 spheroid");
				// The database is closed even on success; callers reopen it with Open.
				lDB.Close();
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			lDB.Close();
			// A partly built file is deleted so that no incomplete GeoPackage is left behind.
			FileSysUtils.DeleteFile(aFilename);
			return false;
		}

		// ------------------------------------------------ reading

		public bool GetTableList(TableInfoList aList)
		{
			try
			{
				// Rows are appended to aList, which is not cleared. If a row fails part way, the
				// rows read before it stay in the list and the method returns false.
				using (SqliteCommand lCmd = CreateCommand("SELECT table_name, data_type FROM gpkg_contents"))
				using (var lReader = lCmd.ExecuteReader())
				{
					while (lReader.Read())
					{
						TableInfo lInfo = new TableInfo();
						lInfo.mName = lReader.GetString(0);
						string lType = lReader.GetString(1);
						if (lType == "features")
							lInfo.mType = TableGeometryType.Vector;
						else if (lType == "tiles")
							lInfo.mType = TableGeometryType.Raster;
						aList.Add(lInfo);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		public bool GetLayerInfo(string aTableName, LayerInfo aInfo)
		{
			try
			{
				using (SqliteCommand lCmd = CreateCommand("SELECT srs_id, min_x, min_y, max_x, max_y FROM gpkg_contents WHERE table_name=@p0", aTableName))
				using (var lReader = lCmd.ExecuteReader())
				{
					// The method fails when no row exists or srs_id is NULL.
					if (!lReader.Read() || lReader.IsDBNull(0))
						return false;
					aInfo.mSrsID = lReader.GetInt32(0);
					// The bounds are taken only when min_x and max_y are non-null, and MakeRect
					// puts min_y at Bottom and max_y at Top.
					if (!lReader.IsDBNull(1) && !lReader.IsDBNull(4))
						aInfo.mBounds = MakeRect(lReader.GetDouble(1), lReader.GetDouble(2), lReader.GetDouble(3), lReader.GetDouble(4));
					return true;
				}
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		public bool GetSpatialRefInfo(int aSrsID, SpatialRefInfo aInfo)
		{
			try
			{
				using (SqliteCommand lCmd = CreateCommand("SELECT organization, organization_coordsys_id, definition FROM gpkg_spatial_ref_sys WHERE srs_id=@p0", aSrsID))
				using (var lReader = lCmd.ExecuteReader())
				{
					if (!lReader.Read())
						return false;
					// aInfo is filled only when a row exists; otherwise it keeps its earlier
					// values.
					aInfo.mSrsID = aSrsID;
					aInfo.mOrganization = lReader.GetString(0);
					aInfo.mOrgCoordSysID = lReader.GetInt32(1);
					aInfo.mDefinition = lReader.GetString(2);
					return true;
				}
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		/// <summary>
		/// The EPSG code when the organization is EPSG, else the WKT definition; null when neither
		/// gives a projection. The undefined geographic SRS (0) is taken as WGS 84 lat/lon.
		/// </summary>
		public static Projection GetProjection(SpatialRefInfo aInfo)
		{
			Projection lProj = null;
			// srs id 0 is mapped straight to WGS 84 whatever the row holds.
			if (aInfo.mSrsID == 0)
				return EpsgCodeMapper.GetProjFromEpsgCode(EpsgCodeMapper.LatLonWGS84);
			// An EPSG code is tried first; the WKT is the fallback. For example, the undefined
			// cartesian row (-1, "NONE", definition "undefined") passes neither test, so the
			// result is null.
			if (String.Compare(aInfo.mOrganization, "EPSG", true) == 0 && aInfo.mOrgCoordSysID > 0)
				lProj = EpsgCodeMapper.GetProjFromEpsgCode((uint)aInfo.mOrgCoordSysID);
			if (lProj == null && !String.IsNullOrEmpty(aInfo.mDefinition) && String.Compare(aInfo.mDefinition, "undefined", true) != 0)
				lProj = Projection.GetProjectionFromWKT(aInfo.mDefinition);
			return lProj;
		}

		public bool GetNumFeatures(string aTableName, ref int aNumFeatures)
		{
			try
			{
				// This counts every row of the table.
				aNumFeatures = Convert.ToInt32(ExecuteScalar("SELECT COUNT(*) FROM " + Quote(aTableName)));
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		public bool GetGeometryColName(string aTableName, ref string aColName)
		{
			try
			{
				// ExecuteScalar returns the first column of the first row, so for a table with
				// several geometry columns only one is returned.
				object lName = ExecuteScalar("SELECT column_name FROM gpkg_geometry_columns WHERE table_name=@p0", aTableName);
				if (lName == null || lName is DBNull)
					return false;
				aColName = (string)lName;
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		// every column but the primary key and the geometry column
		public bool GetAttributeTypes(string aTableName, string aGeomColName, AttributeTypeList aTypes)
		{
			try
			{
				using (SqliteCommand lCmd = CreateCommand("SELECT name, type, pk FROM pragma_table_info(@p0)", aTableName))
				using (var lReader = lCmd.ExecuteReader())
				{
					while (lReader.Read())
					{
						string lName = lReader.GetString(0);
						// Columns with pk != 0 and the geometry column (compared ignoring case)
						// are skipped, leaving only attribute columns.
						if (lReader.GetInt32(2) != 0 || String.Compare(lName, aGeomColName, true) == 0)
							continue;
						string lType = lReader.GetString(1).ToUpperInvariant();
						AttributeType lAttr = new AttributeType();
						lAttr.mName = lName;
						// "INT" is checked first, so INTEGER, BIGINT and TINYINT all map to
						// Integer. Unmatched types such as TEXT stay String with mWidth 0.
						if (lType.Contains("INT"))
							lAttr.mDataType = AttributeDataType.Integer;
						else if (lType.Contains("DOUBLE") || lType.Contains("REAL") || lType.Contains("FLOAT"))
							lAttr.mDataType = AttributeDataType.Real;
						aTypes.Add(lAttr);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		// one list per row, in rowid order (the order GetFeatureData uses)
		public bool GetAttributeValueLists(string aTableName, AttributeTypeList aTypes, AttrValueListList aLists)
		{
			try
			{
				// Column 0 is rowid, so attribute i is read from reader column i + 1.
				string lCols = "rowid";
				foreach (AttributeType lType in aTypes)
					lCols += ", " + Quote(lType.mName);
				using (SqliteCommand lCmd = CreateCommand("SELECT " + lCols + " FROM " + Quote(aTableName) + " ORDER BY rowid"))
				using (var lReader = lCmd.ExecuteReader())
				{
					while (lReader.Read())
					{
						AttrValueList lList = new AttrValueList(aTypes.Count);
						for (int i = 0; i < aTypes.Count; ++i)
						{
							// NULL values are omitted, so a row's list can be shorter than aTypes.
							// Values are converted with the invariant culture, so 2.5 becomes
							// "2.5".
							if (!lReader.IsDBNull(i + 1))
								lList.Add(new AttrValue(aTypes[i].mName, Convert.ToString(lReader.GetValue(i + 1), CultureInfo.InvariantCulture)));
						}
						aLists.Add(lList);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		public bool GetFeatureData(string aTableName, string aGeomColName, int aIndex, out Stream aData)
		{
			aData = null;
			try
			{
				// aIndex is a zero-based position in rowid order, matching the list index produced
				// by GetAttributeValueLists. The method returns false when the offset is past the
				// end or the value is not a blob, for example NULL.
				object lBlob = ExecuteScalar("SELECT " + Quote(aGeomColName) + " FROM " + Quote(aTableName) + " ORDER BY rowid LIMIT 1 OFFSET @p0", aIndex);
				if (lBlob is byte[])
				{
					aData = new MemoryStream((byte[])lBlob);
					return true;
				}
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		/// <summary>
		/// Reads the header and leaves the reader at the WKB. False for a bad magic or an empty
		/// geometry.
		/// </summary>
		public static bool ReadGeoPackageBinaryHeader(BinaryReader aReader, GeoPackageBinaryHeader aHeader)
		{
			try
			{
				// The blob must start with the bytes 'G' and 'P'; otherwise the method returns
				// false having read two bytes.
				if (aReader.ReadByte() != 'G' || aReader.ReadByte() != 'P')
					return false;
				aHeader.mVersion = aReader.ReadByte();
				aHeader.mFlags = aReader.ReadByte();
				// Bit 0 set means little-endian; the srs id and the envelope doubles below both
				// follow this order.
				bool lLittle = (aHeader.mFlags & 0x01) != 0;
				byte[] lSrs = aReader.ReadBytes(4);
				aHeader.mSrsID = lLittle ? BinaryPrimitives.ReadInt32LittleEndian(lSrs) : BinaryPrimitives.ReadInt32BigEndian(lSrs);
				// The envelope code sits in bits 1 to 3. Codes 0 to 4 give 0, 4, 6, 6 or 8
				// doubles, and codes 5 to 7 are rejected. For example, flags 0x03 mean
				// little-endian with four doubles, so the reader ends 8 + 32 = 40 bytes in.
				int lEnvelopeCode = (aHeader.mFlags >> 1) & 0x07;
				int[] lCounts = { 0, 4, 6, 6, 8 };
				if (lEnvelopeCode >= lCounts.Length)
					return false;
				aHeader.mEnvelope = new double[lCounts[lEnvelopeCode]];
				for (int i = 0; i < aHeader.mEnvelope.Length; ++i)
				{
					byte[] lVal = aReader.ReadBytes(8);
					aHeader.mEnvelope[i] = lLittle ? BinaryPrimitives.ReadDoubleLittleEndian(lVal) : BinaryPrimitives.ReadDoubleBigEndian(lVal);
				}
				// The header is fully read even for an empty geometry, so aHeader is filled while
				// the result is false.
				return !aHeader.IsEmpty();
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Writes a version 0 header with an XY envelope (none for points), in aByteOrder.
		/// </summary>
		public static bool WriteGeoPackageBinaryHeader(BinaryWriter aWriter, int aSrsID, WkbGeometry aGeometry, byte aByteOrder)
		{
			try
			{
				bool lLittle = aByteOrder == WkbGeometry.LittleEndian;
				bool lIsPoint = aGeometry is WkbPoint;
				aWriter.Write((byte)'G');
				aWriter.Write((byte)'P');
				aWriter.Write((byte)0);
				// 0x02 is envelope code 1 (XY, four doubles) and 0x01 is little-endian. The empty
				// flag is never set.
				aWriter.Write((byte)((lIsPoint ? 0 : 0x02) | (lLittle ? 0x01 : 0)));
				// The buffer holds 8 bytes and is reused: only its first 4 are written for the srs
				// id, then all 8 for each double.
				byte[] lBuf = new byte[8];
				if (lLittle) BinaryPrimitives.WriteInt32LittleEndian(lBuf, aSrsID); else BinaryPrimitives.WriteInt32BigEndian(lBuf, aSrsID);
				aWriter.Write(lBuf, 0, 4);
				if (!lIsPoint)
				{
					WkbGeometry.Envelope lEnv = aGeometry.GetEnvelope();
					// The order is minX, maxX, minY, maxY. The resulting header is 8 bytes for a
					// point and 40 bytes otherwise.
					foreach (double lVal in new double[] { lEnv.mMinX, lEnv.mMaxX, lEnv.mMinY, lEnv.mMaxY })
					{
						if (lLittle) BinaryPrimitives.WriteDoubleLittleEndian(lBuf, lVal); else BinaryPrimitives.WriteDoubleBigEndian(lBuf, lVal);
						aWriter.Write(lBuf);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		// ------------------------------------------------ writing

		/// <summary>
		/// Finds or adds the projection's entry; EPSG when it has a code, else a WKT entry with a
		/// new id.
		/// </summary>
		public bool AddSpatialRef(Projection aProj, ref int aSrsID)
		{
			try
			{
				if (aProj == null)
					return false;
				string lWkt = aProj.GetWktString();
				int lCode = (int)EpsgCodeMapper.GetEpsgCodeFromProj(aProj);
				// With an EPSG code, the srs id is the code itself. An existing row with that id
				// is reused as it is.
				if (lCode > 0)
				{
					if (Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM gpkg_spatial_ref_sys WHERE srs_id=@p0", lCode)) == 0)
						ExecuteNonQuery("INSERT INTO gpkg_spatial_ref_sys VALUES (@p0, @p1, 'EPSG', @p1, @p2, NULL)", "EPSG:" + lCode, lCode, lWkt);
					aSrsID = lCode;
					return true;
				}
				// Without a code, an identical WKT string finds the existing row. Otherwise a new
				// id is MAX(100000, largest id + 1): after CreateDatabase's rows (-1, 0, 4326) the
				// first is 100000 and the next 100001.
				object lID = ExecuteScalar("SELECT srs_id FROM gpkg_spatial_ref_sys WHERE definition=@p0", lWkt);
				if (lID == null)
				{
					lID = ExecuteScalar("SELECT MAX(100000, MAX(srs_id) + 1) FROM gpkg_spatial_ref_sys");
					ExecuteNonQuery("INSERT INTO gpkg_spatial_ref_sys VALUES (@p0, @p1, 'NONE', @p1, @p2, NULL)", aProj.ToString(), lID, lWkt);
				}
				aSrsID = Convert.ToInt32(lID);
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		public bool CreateFeatureTable(string aTableName, WkbGeometry.GeometryType aGeomType, AttributeTypeList aAttrTypes)
		{
			// The geometry column is always named "geometry", which AddFeatureData and its
			// GetAttributeTypes call rely on.
			string lSql = String.Format("CREATE TABLE {0} (fid INTEGER PRIMARY KEY AUTOINCREMENT, geometry {1}",
				Quote(aTableName), WkbGeometry.GeometryTypeToString(aGeomType));
			// Column names are quoted but not cleaned here. AddFeatureData matches values by the
			// cleaned attribute name, so a column whose name differs from that cleaned form
			// receives no values.
			foreach (AttributeType lType in aAttrTypes)
				lSql += ", " + Quote(lType.mName) + " " + lType.GetSqlType();
			return TryExecute(lSql + ")");
		}

		public bool AddUserDataTable(string aTableName, TableGeometryType aType, int aSrsID, Rectangle2Dd aBounds)
		{
			// @p0 fills both table_name and identifier. Both are unique, so adding the same table
			// twice fails. Min and Max make the stored bounds independent of the rectangle's
			// orientation.
			return TryExecute("INSERT INTO gpkg_contents (table_name, data_type, identifier, min_x, min_y, max_x, max_y, srs_id) VALUES (@p0, @p1, @p0, @p2, @p3, @p4, @p5, @p6)",
				aTableName, aType == TableGeometryType.Raster ? "tiles" : "features",
				Math.Min(aBounds.Left, aBounds.Right), Math.Min(aBounds.Top, aBounds.Bottom), Math.Max(aBounds.Left, aBounds.Right), Math.Max(aBounds.Top, aBounds.Bottom), aSrsID);
		}

		public bool RegisterGeometry(string aTableName, string aColName, string aGeomTypeName, int aSrsID)
		{
			// z and m are both 0, declaring 2D geometries.
			return TryExecute("INSERT INTO gpkg_geometry_columns VALUES (@p0, @p1, @p2, @p3, 0, 0)", aTableName, aColName, aGeomTypeName, aSrsID);
		}

		// attributes whose cleaned names are not columns of the table are left out
		public bool AddFeatureData(string aTableName, AttrValueList aValues, byte[] aGeometry)
		{
			try
			{
				AttributeTypeList lColumns = new AttributeTypeList();
				// If this lookup fails, lColumns stays empty and only the geometry is inserted.
				GetAttributeTypes(aTableName, "geometry", lColumns);
				using (SqliteCommand lCmd = CreateCommand(""))
				{
					string lNames = "geometry", lValues = "@g";
					lCmd.Parameters.AddWithValue("@g", aGeometry);
					foreach (AttrValue lAttr in aValues)
					{
						AttributeType lKey = new AttributeType();
						lKey.mName = CleanUpAttrName(lAttr.Name);
						// Parameters are named by the lowercased cleaned name. When two attributes
						// clean to the same name ignoring case, for example "a b" and "A_B", only
						// the first is kept.
						if (lColumns.GetSimilar(lKey) == null || lCmd.Parameters.Contains("@" + lKey.mName.ToLowerInvariant()))
							continue;
						lNames += ", " + Quote(lKey.mName);
						lValues += ", @" + lKey.mName.ToLowerInvariant();
						// Values are bound as text, with null as "", and SQLite's column affinity
						// decides the stored type.
						lCmd.Parameters.AddWithValue("@" + lKey.mName.ToLowerInvariant(), lAttr.Value ?? "");
					}
					lCmd.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(aTableName), lNames, lValues);
					lCmd.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		// letters, digits and '_' only, not starting with a digit
		public static string CleanUpAttrName(string aName)
		{
			// Trim runs first so surrounding spaces do not become underscores. Null is treated as
			// "".
			char[] lChars = (aName ?? "").Trim().ToCharArray();
			for (int i = 0; i < lChars.Length; ++i)
			{
				if (!Char.IsLetterOrDigit(lChars[i]))
					lChars[i] = '_';
			}
			string lName = new string(lChars);
			// A leading "x" is added to empty names and names starting with a digit. For example,
			// " 2nd road-name " becomes "x2nd_road_name", and null becomes "x".
			if (lName.Length == 0 || Char.IsDigit(lName[0]))
				lName = "x" + lName;
			return lName;
		}

		// ------------------------------------------------ tiles

		public bool CreateTileTable(string aTableName, int aSrsID, Rectangle2Dd aBounds)
		{
			// The UNIQUE key on (zoom_level, tile_column, tile_row) is what lets AddTile replace a
			// tile in place. The matrix set row is inserted only when the CREATE succeeds.
			return TryExecute("CREATE TABLE " + Quote(aTableName) + " (id INTEGER PRIMARY KEY AUTOINCREMENT, zoom_level INTEGER NOT NULL, " +
				"tile_column INTEGER NOT NULL, tile_row INTEGER NOT NULL, tile_data BLOB NOT NULL, UNIQUE (zoom_level, tile_column, tile_row))")
				&& TryExecute("INSERT INTO gpkg_tile_matrix_set VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", aTableName, aSrsID,
					Math.Min(aBounds.Left, aBounds.Right), Math.Min(aBounds.Top, aBounds.Bottom), Math.Max(aBounds.Left, aBounds.Right), Math.Max(aBounds.Top, aBounds.Bottom));
		}

		public bool AddTileMatrix(string aTableName, int aZoomLevel, int aMatrixWidth, int aMatrixHeight, int aTileWidth, int aTileHeight, double aPixelXSize, double aPixelYSize)
		{
			// There is one row per zoom level; the (table_name, zoom_level) key makes a repeated
			// level fail.
			return TryExecute("INSERT INTO gpkg_tile_matrix VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
				aTableName, aZoomLevel, aMatrixWidth, aMatrixHeight, aTileWidth, aTileHeight, aPixelXSize, aPixelYSize);
		}

		public bool AddTile(string aTableName, int aZoomLevel, int aCol, int aRow, byte[] aData)
		{
			// INSERT OR REPLACE overwrites a tile already stored at the same level, column and
			// row.
			return TryExecute("INSERT OR REPLACE INTO " + Quote(aTableName) + " (zoom_level, tile_column, tile_row, tile_data) VALUES (@p0, @p1, @p2, @p3)",
				aZoomLevel, aCol, aRow, aData);
		}

		/// <summary>
		/// The tile matrix set bounds and the finest zoom level that has a tile matrix.
		/// </summary>
		public bool GetTileMatrixSet(string aTableName, ref Rectangle2Dd aBounds, ref int aZoomLevel, ref int aMatrixWidth, ref int aMatrixHeight, ref int aTileWidth, ref int aTileHeight)
		{
			try
			{
				using (SqliteCommand lCmd = CreateCommand("SELECT min_x, min_y, max_x, max_y FROM gpkg_tile_matrix_set WHERE table_name=@p0", aTableName))
				using (var lReader = lCmd.ExecuteReader())
				{
					if (!lReader.Read())
						return false;
					// These are the tile matrix set bounds, not the gpkg_contents bounds.
					aBounds = MakeRect(lReader.GetDouble(0), lReader.GetDouble(1), lReader.GetDouble(2), lReader.GetDouble(3));
				}
				// Ordering by zoom_level DESC picks the finest level. When no matrix exists, the
				// result is false even though aBounds is already set.
				using (SqliteCommand lCmd = CreateCommand("SELECT zoom_level, matrix_width, matrix_height, tile_width, tile_height FROM gpkg_tile_matrix " +
					"WHERE table_name=@p0 ORDER BY zoom_level DESC LIMIT 1", aTableName))
				using (var lReader = lCmd.ExecuteReader())
				{
					if (!lReader.Read())
						return false;
					aZoomLevel = lReader.GetInt32(0);
					aMatrixWidth = lReader.GetInt32(1);
					aMatrixHeight = lReader.GetInt32(2);
					aTileWidth = lReader.GetInt32(3);
					aTileHeight = lReader.GetInt32(4);
				}
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		// the encoded image of one tile, or null
		public byte[] GetTile(string aTableName, int aZoomLevel, int aCol, int aRow)
		{
			try
			{
				// The result is null when no tile exists at that position or tile_data is not a
				// blob.
				return ExecuteScalar("SELECT tile_data FROM " + Quote(aTableName) + " WHERE zoom_level=@p0 AND tile_column=@p1 AND tile_row=@p2",
					aZoomLevel, aCol, aRow) as byte[];
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return null;
		}

		// ------------------------------------------------ private

		private static Rectangle2Dd MakeRect(double aMinX, double aMinY, double aMaxX, double aMaxY)
		{
			// The Y axis points up: min_y goes to Bottom and max_y to Top.
			Rectangle2Dd lRect = new Rectangle2Dd();
			lRect.Left = aMinX;
			lRect.Bottom = aMinY;
			lRect.Right = aMaxX;
			lRect.Top = aMaxY;
			return lRect;
		}

		// identifiers cannot be parameters, so they are double-quoted
		private static string Quote(string aName)
		{
			// Inner double quotes are doubled, so my"table becomes "my""table".
			return "\"" + aName.Replace("\"", "\"\"") + "\"";
		}

		// aValues become parameters @p0, @p1, ...
		private SqliteCommand CreateCommand(string aSql, params object[] aValues)
		{
			// With no connection this throws, and the calling methods' catch blocks turn that into
			// a false or null result. The caller disposes the returned command.
			SqliteCommand lCmd = mConnection.CreateCommand();
			lCmd.CommandText = aSql;
			for (int i = 0; i < aValues.Length; ++i)
				lCmd.Parameters.AddWithValue("@p" + i, aValues[i] ?? DBNull.Value);
			return lCmd;
		}

		private object ExecuteScalar(string aSql, params object[] aValues)
		{
			using (SqliteCommand lCmd = CreateCommand(aSql, aValues))
				return lCmd.ExecuteScalar();
		}

		private void ExecuteNonQuery(string aSql, params object[] aValues)
		{
			using (SqliteCommand lCmd = CreateCommand(aSql, aValues))
				lCmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Lets the bool-returning writers report an exception and return false in a single call.
		/// </summary>
		private bool TryExecute(string aSql, params object[] aValues)
		{
			try
			{
				ExecuteNonQuery(aSql, aValues);
				return true;
			}
			catch (Exception e)
			{
				exc.ReportException(e);
			}
			return false;
		}

		/// <summary>
		/// The connection is null while closed; every query needs Open to have succeeded first.
		/// </summary>
		private SqliteConnection mConnection;
	}
}
