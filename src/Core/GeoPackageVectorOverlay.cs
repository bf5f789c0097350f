/*
 * Loads one feature table of a GeoPackage file into the overlay, and writes overlays back out as
 * GeoPackage feature tables. Load opens the database and turns the layer's spatial reference into
 * a projection. It then reads the attribute rows and, for each feature, strips the GeoPackage
 * binary header from the geometry blob and decodes the WKB body, and AddGeometry turns points,
 * lines and polygons into overlay features. Export gathers features from several overlays, either
 * per overlay or merged, and hands each kind to SavePoints, SaveLines or SaveAreas. Each of those
 * opens the file, creates and registers a table, derives its attribute columns from all of its
 * features, and then writes one row per feature. Each call creates one progress reporter, and it
 * is checked for cancellation between features and between tables.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
   public class GeoPackageVectorOverlay : VectorOverlay
   {

      /// <summary>
      /// Kept for the overlay's lifetime; Load opens it on the overlay's file and closes it again
      /// before returning, while Export and the Save methods use their own connections.
      /// </summary>
      private GeoPackageDatabase mDatabase;
      /// <summary>
      /// Name of the feature table that Load reads; it is empty after construction, so SetTableName
      /// has to be called before Load to point at a real table.
      /// </summary>
      private String mTableName;

      public GeoPackageVectorOverlay( string aFilename )
         : base( aFilename )
      {
         mDatabase = new GeoPackageDatabase();
         mTableName = "";
      }

      public String GetTableName( )
      {
         return mTableName;
      }

      public void SetTableName( String aName )
      {
         mTableName = aName;
         // The table name also becomes the overlay's description, which Export later passes to
         // CreateTableName when it splits output by layer.
         SetDescription( aName );
      }


      /// <summary>
      /// Returns true only when the file opens, every required query succeeds and CompleteLoad
      /// reports success; any other outcome, including a cancel, leaves loaded false and triggers
      /// Unload.
      /// </summary>
      public override bool Load( )
      {
         bool loaded = false;

         string filename = GetFilename( );
         if( mDatabase.Open( filename ) )
         {
            // set up progress dialog
            IProgressReporter reporter = Map.Instance.CreateProgressReporter( );
            reporter.SetTitle( string.Format( Localization.GetString( "core_fmt_loading" ),
                                              FileSysUtils.GetFileName( filename, true ) ) );

            try
            {
               string tableName = GetTableName( );

               // get extent of EPSG from table
               GeoPackageDatabase.LayerInfo layerInfo = new GeoPackageDatabase.LayerInfo( );
               // The layer info supplies the spatial reference id used by the next query.
               if( !mDatabase.GetLayerInfo( tableName, layerInfo ) )
                  throw new Exception( "Failed to get layer info." );

               GeoPackageDatabase.SpatialRefInfo srsInfo = new GeoPackageDatabase.SpatialRefInfo( );
               if( !mDatabase.GetSpatialRefInfo( layerInfo.mSrsID, srsInfo ) )
                  throw new Exception( "Failed to get spatial ref info." );

               // A null projection first flags the overlay as failing on its projection and then
               // takes the general failure path, so callers can tell this case apart from other
               // load errors.
               Projection proj = GeoPackageDatabase.GetProjection( srsInfo );
               if( proj == null )
               {
                  SetFailLoadProjection( true );
                  throw new Exception( "Unsupported projection." );
               }

               SetNativeProjection( proj ); // features will automatically be transformed into display coordinates

               int numFeatures = 0;
               // The count drives both the progress range and the feature loop below, so failing
               // to read it aborts the load.
               if( !mDatabase.GetNumFeatures( tableName, ref numFeatures ) )
                  throw new Exception( "Failed to get number of features." );

               // Starts as "geometry", which is what gets passed on if the lookup fails and leaves
               // it unchanged; this lookup and the two attribute lookups below only log a failure,
               // and the load carries on.
               string geomColName = "geometry";
               if( !mDatabase.GetGeometryColName( tableName, ref geomColName ) )
                  Console.WriteLine( "Failed to get geometry column name" );

               GeoPackageDatabase.AttributeTypeList attrTypes = new GeoPackageDatabase.AttributeTypeList( );
               if( !mDatabase.GetAttributeTypes( tableName, geomColName, attrTypes ) )
                  Console.WriteLine( "Failed to get attribute types" );

               AttrValueListList attrValLists = new AttrValueListList( );
               if( !mDatabase.GetAttributeValueLists( tableName, attrTypes, attrValLists ) )
                  Console.WriteLine( "Failed to get attribute values" );

               bool useAttrs = true;
               // Attribute rows are matched to geometries by position, so they are used only when
               // there is exactly one row per feature; with 100 features but 98 rows, every
               // feature gets an empty attribute list instead.
               if( attrValLists.Count != numFeatures )
               {
                  useAttrs = false;
               }

               reporter.SetRange( 0, numFeatures );

               for( int featureIndex = 0; featureIndex < numFeatures; ++featureIndex )
               {
                  // The thrown exception lands in the catch below, so loaded stays false and the
                  // partial load is unloaded.
                  if( reporter.IsCancelRequested( ) )
                     throw new Exception( "Cancel" );

                  reporter.SetProgress( featureIndex );

                  // With attributes disabled, each feature gets its own new empty list.
                  AttrValueList attrValueList = useAttrs ? attrValLists[featureIndex] : new AttrValueList( );

                  // read the geometry
                  Stream featureData;
                  // A feature is skipped without stopping the load when its blob cannot be
                  // fetched, its GeoPackage header does not parse, or its WKB body decodes to
                  // null.
                  if( mDatabase.GetFeatureData( tableName, geomColName, featureIndex, out featureData ) )
                  {
                     using( BinaryReader reader = new BinaryReader( featureData ) )
                     {
                        GeoPackageDatabase.GeoPackageBinaryHeader header = new GeoPackageDatabase.GeoPackageBinaryHeader( );
                        // The GeoPackage header has to be consumed first so that the reader sits
                        // at the start of the WKB record that ReadGeometry expects.
                        if( GeoPackageDatabase.ReadGeoPackageBinaryHeader( reader, header ) )
                        {
                           WkbGeometry geometry = WkbGeometry.ReadGeometry( reader );
                           if( geometry != null )
                              AddGeometry( geometry, attrValueList );
                        }
                     }

                     featureData.Dispose( );
                  }
               }

               // The overall result comes from CompleteLoad once every feature has been added.
               loaded = CompleteLoad( );
            }
            catch( Exception ex )
            {
               // Every failure, including the "Cancel" thrown on a user request, is passed to
               // exc.ReportException rather than rethrown, and execution falls through to the
               // cleanup below.
               exc.ReportException( ex );
            }

            // Both the database and the reporter are closed after the catch, so they are released
            // whether the load succeeded or threw.
            mDatabase.Close( );
            reporter.Close( );
         }

         // delete vectors and raster if load failed
         if( !loaded )
            Unload( );

         return loaded;
      }


      public override void Unload( )
      {
      }


      /// <summary>
      /// Writes the chosen feature kinds of all given overlays into the GeoPackage file; returns
      /// false if the user cancels or anything throws.
      /// </summary>
      public static bool Export( string aFilename, GeoPackageExportOptions aOptions, VectorOverlayList aOverlays, Rectangle2Dd aExportBounds )
      {
         bool ok = false;

         // set up progress dialog
         IProgressReporter reporter = Map.Instance.CreateProgressReporter( );
         reporter.SetTitle( string.Format( Localization.GetString( "core_fmt_exporting" ),
                                           FileSysUtils.GetFileName( aFilename, true ) ) );

         // The range covers every feature of every overlay, and each Save method advances it by
         // one for each feature it writes.
         long featureCount = 0;
         foreach( VectorOverlay overlay in aOverlays )
         {
            featureCount += overlay.GetFeatureCount( );
         }
         reporter.SetRange( 0, featureCount );


         try
         {
            // Each overlay gets its own tables, named from the base table name, the overlay
            // description and a type suffix; areas, lines and points are written in that order,
            // with a cancel check after each.
            if( aOptions.Vector.mSplitByLayer )
            {
               // write a separate set of tables for each vector overlay
               foreach( VectorOverlay overlay in aOverlays )
               {
                  AreaList areas = overlay.GetAreas( true );
                  LineList lines = overlay.GetLines( true );
                  PointList points = overlay.GetPoints( true );

                  if( aOptions.Vector.mExportAreas && !areas.IsEmpty( ) )
                  {
                     string tableName = CreateTableName( aOptions.Vector.mAreaTableName, overlay.GetDescription( ), "_areas" );
                     SaveAreas( aFilename, tableName, areas, aExportBounds, reporter );
                  }

                  if( reporter.IsCancelRequested( ) )
                     throw new Exception( "Cancel" );

                  if( aOptions.Vector.mExportLines && !lines.IsEmpty( ) )
                  {
                     string tableName = CreateTableName( aOptions.Vector.mLineTableName, overlay.GetDescription( ), "_lines" );
                     SaveLines( aFilename, tableName, lines, aExportBounds, reporter );
                  }

                  if( reporter.IsCancelRequested( ) )
                     throw new Exception( "Cancel" );

                  if( aOptions.Vector.mExportPoints && !points.IsEmpty( ) )
                  {
                     string tableName = CreateTableName( aOptions.Vector.mPointTableName, overlay.GetDescription( ), "_points" );
                     SavePoints( aFilename, tableName, points, aExportBounds, reporter );
                  }

                  if( reporter.IsCancelRequested( ) )
                     throw new Exception( "Cancel" );
               }
            }
            else // combine all vectors together into single set of tables
            {
               // Features of all overlays are pooled into one list per kind and written under the
               // base table names exactly as given, without going through CreateTableName.
               AreaList areas = new AreaList( );
               LineList lines = new LineList( );
               PointList points = new PointList( );

               foreach( VectorOverlay overlay in aOverlays )
               {
                  AreaList overlayAreas = overlay.GetAreas( true );
                  LineList overlayLines = overlay.GetLines( true );
                  PointList overlayPoints = overlay.GetPoints( true );

                  areas.AddRange( overlayAreas );
                  lines.AddRange( overlayLines );
                  points.AddRange( overlayPoints );
               }

               if( aOptions.Vector.mExportAreas && !areas.IsEmpty( ) )
                  SaveAreas( aFilename, aOptions.Vector.mAreaTableName, areas, aExportBounds, reporter );

               if( reporter.IsCancelRequested( ) )
                  throw new Exception( "Cancel" );

               if( aOptions.Vector.mExportLines && !lines.IsEmpty( ) )
                  SaveLines( aFilename, aOptions.Vector.mLineTableName, lines, aExportBounds, reporter );

               if( reporter.IsCancelRequested( ) )
                  throw new Exception( "Cancel" );

               if( aOptions.Vector.mExportPoints && !points.IsEmpty( ) )
                  SavePoints( aFilename, aOptions.Vector.mPointTableName, points, aExportBounds, reporter );

               if( reporter.IsCancelRequested( ) )
                  throw new Exception( "Cancel" );
            }
            // ok is set only after every table and cancel check has passed; the empty catch turns
            // any exception, including Cancel, into a false result.
            ok = true;
         }
         catch
         {
            // do nothing, ok will be false
         }

         // The reporter is closed on both the success and the failure path.
         reporter.Close( );

         return ok;
      }


      // ----------------------------------------------------------------------

      private void AddGeometry( WkbGeometry aGeometry, AttrValueList aAttrValList )
      {
         // Only point, line string and polygon geometries, flat or 2.5D, become features; any
         // other type falls into default and the feature is dropped.
         switch( aGeometry.GetGeometryType( ) )
         {
            case WkbGeometry.GeometryType.Point:
            case WkbGeometry.GeometryType.Point25D:
               AddWkbPoint( (WkbPoint)aGeometry, aAttrValList );
               break;

            case WkbGeometry.GeometryType.LineString:
            case WkbGeometry.GeometryType.LineString25D:
               AddWkbLineString( (WkbLineString)aGeometry, aAttrValList );
               break;

            case WkbGeometry.GeometryType.Polygon:
            case WkbGeometry.GeometryType.Polygon25D:
               AddWkbPolygon( (WkbPolygon)aGeometry, aAttrValList );
               break;

            default:
               break;
         }
      }

      // ----------------------------------------------------------------------

      private void AddWkbPoint( WkbPoint aPoint, AttrValueList aAttrValList )
      {
         FeaturePoint point = new FeaturePoint( this );
         Point2Dd pos = new Point2Dd( aPoint.GetX( ), aPoint.GetY( ) );
         point.SetPosition( pos );

         // Z is narrowed from double to float, and the point is then marked unmodified so that a
         // freshly loaded point with an elevation is not reported as changed.
         if( aPoint.Is3D( ) )
         {
            float z = (float)aPoint.GetZ( );
            point.SetElevation( z );
            point.SetModified( false );
         }

         // An empty list means there are no attributes to apply, either because the row was blank
         // or because Load stopped matching rows to features.
         if( aAttrValList.Count > 0 )
            point.SetAttributeValuePairs( aAttrValList );

         AddPoint( point );
      }

      // ----------------------------------------------------------------------

      private void AddWkbLineString( WkbLineString aLineString, AttrValueList aAttrValList )
      {
         FeatureLine line = new FeatureLine( this );
         line.SetPoints( aLineString.GetVerticesXY( ) );

         // Z values are narrowed to float, one per vertex, and their units are left as unknown.
         if( aLineString.Is3D( ) )
         {
            CoordinateList z = aLineString.GetVerticesZ( );
            ElevList elev = new ElevList( z.Count );
            for( int i = 0; i < z.Count; ++i )
               elev.Add( (float)z[i] );
            line.SetVertexElevations( elev, ElevUnits.Unknown );
         }

         if( aAttrValList.Count > 0 )
            line.SetAttributeValuePairs( aAttrValList );

         AddLine( line );
      }

      // ----------------------------------------------------------------------

      private void AddWkbPolygon( WkbPolygon aPolygon, AttrValueList aAttrValList )
      {
         FeatureArea area = new FeatureArea( this );
         // The outer ring becomes the area outline, and inner rings are added below as islands.
         WkbPolygon.Ring ring = aPolygon.GetOuterRing( );
         area.SetPoints( ring.GetVerticesXY( ) );

         if( aPolygon.Is3D( ) )
         {
            CoordinateList z = ring.GetVerticesZ( );
            ElevList elev = new ElevList( z.Count );
            for( int i = 0; i < z.Count; ++i )
               elev.Add( (float)z[i] );
            area.SetVertexElevations( elev, ElevUnits.Unknown );
         }

         if( aAttrValList.Count > 0 )
            area.SetAttributeValuePairs( aAttrValList );

         int numInnerRings = aPolygon.GetNumInnerRings( );
         for( int i = 0; i < numInnerRings; ++i )
         {
            WkbPolygon.Ring innerRing = aPolygon.GetInnerRing( i );
            // Each inner ring becomes an island; in 3D its Z values come along as floats,
            // otherwise null is passed for the elevations.
            if( aPolygon.Is3D( ) )
            {
               CoordinateList z = innerRing.GetVerticesZ( );
               ElevList elev = new ElevList( z.Count );
               for( int j = 0; j < z.Count; ++j )
                  elev.Add( (float)z[j] );
               area.AddIsland( innerRing.GetVerticesXY( ), elev );
            }
            else
            {
               area.AddIsland( innerRing.GetVerticesXY( ), null );
            }
         }

         AddArea( area );
      }

      // ----------------------------------------------------------------------

      private static string CreateTableName( string aBaseName, string aLayerName, string aTypeSuffix )
      {
         // remove any additional stuff like ": (123 Areas)"
         int colon = aLayerName.IndexOfAny( new char[] { '(', '[' } );
         if( colon != -1 )
         {
            aLayerName = aLayerName.Substring( 0, colon );
            aLayerName = aLayerName.Trim( );
         }

         // remove invalid characters for table names
         char[] invalidChars = new char[] {
            '[', ']', '\\', '/', ':', '*', '?', '\"', '\t', '\r', '\n', '<', '>', '|', '.', ' ', '-'
         };
         // Every listed character, including spaces, dots and hyphens, is replaced by an
         // underscore, so "my.layer-1" becomes "my_layer_1".
         foreach( char c in invalidChars )
            aLayerName = aLayerName.Replace( c, '_' );

         // prepend base table name
         string fullName = "";
         // Trace with base "", layer "2019 roads (12 Lines)" and suffix "_lines": the name is cut
         // at '(' and trimmed to "2019 roads", the space becomes '_' to give "2019_roads_lines",
         // and the leading digit is then replaced by 'x', giving "x019_roads_lines"; with base
         // "export" the result is "export_2019_roads_lines".
         if( !string.IsNullOrEmpty( aBaseName ) )
         {
            fullName = aBaseName + "_" + aLayerName + aTypeSuffix;
         }
         else
         {
            fullName = aLayerName + aTypeSuffix;
         }

         // table names can't start with digits
         if( char.IsDigit( fullName[0] ) )
            fullName = "x" + fullName.Substring( 1 );

         return fullName;
      }


      // ----------------------------------------------------------------------

      private static bool SavePoints( string aFilename, string aTableName, PointList aPoints, Rectangle2Dd aExportBounds, IProgressReporter aProgressReporter )
      {
         // Opens its own connection to the export file, so each table is set up, written and
         // closed on its own. Returns false if the file does not open, if a setup step fails or if
         // a cancel is seen, and closes the database on every path after a successful open.
         GeoPackageDatabase db = new GeoPackageDatabase( );
         if( db.Open( aFilename ) )
         {
            int srsID = -1;
            // The global projection is registered as the spatial reference, and the id returned
            // through srsID is used by the table registration, the geometry column and every
            // feature header; features are written in global coordinates to match.
            if( !db.AddSpatialRef( CoordinateTransforms.GlobalProjection, ref srsID ) )
               { db.Close( ); return false; }

            // Column types are derived from all of the points before the table is created, so the
            // table has one column for every attribute name found.
            GeoPackageDatabase.AttributeTypeList attrTypeList = CreateAttributeTypeList( new FeatureList( aPoints ) );

            if( !db.CreateFeatureTable( aTableName, WkbGeometry.GeometryType.Point, attrTypeList ) )
               { db.Close( ); return false; }

            if( !db.AddUserDataTable( aTableName, GeoPackageDatabase.TableGeometryType.Vector, srsID, aExportBounds ) )
               { db.Close( ); return false; }

            // The geometry column is registered under the same "geometry" name that
            // CreateAttributeTypeList keeps out of the attribute columns.
            if( !db.RegisterGeometry( aTableName, "geometry", "POINT", srsID ) )
               { db.Close( ); return false; }

            bool ok = true;
            foreach( FeaturePoint feature in aPoints )
            {
               SavePoint( db, aTableName, feature, srsID );

               // Cancel is checked after each feature is written, so a cancel stops the table with
               // that feature already stored and makes the method return false.
               if( aProgressReporter.IsCancelRequested( ) )
               {
                  ok = false;
                  break;
               }

               aProgressReporter.IncrementProgress( 1 );
            }

            db.Close( );

            return ok;
         }
         return false;
      }

      // ----------------------------------------------------------------------

      private static bool SaveLines( string aFilename, string aTableName, LineList aLines, Rectangle2Dd aExportBounds, IProgressReporter aProgressReporter )
      {
         // Follows the same sequence as SavePoints, but the table is created for line strings and
         // the geometry column is registered as "LINESTRING".
         GeoPackageDatabase db = new GeoPackageDatabase( );
         if( db.Open( aFilename ) )
         {
            int srsID = -1;
            if( !db.AddSpatialRef( CoordinateTransforms.GlobalProjection, ref srsID ) )
               { db.Close( ); return false; }

            GeoPackageDatabase.AttributeTypeList attrTypeList = CreateAttributeTypeList( new FeatureList( aLines ) );

            if( !db.CreateFeatureTable( aTableName, WkbGeometry.GeometryType.LineString, attrTypeList ) )
               { db.Close( ); return false; }

            if( !db.AddUserDataTable( aTableName, GeoPackageDatabase.TableGeometryType.Vector, srsID, aExportBounds ) )
               { db.Close( ); return false; }

            if( !db.RegisterGeometry( aTableName, "geometry", "LINESTRING", srsID ) )
               { db.Close( ); return false; }

            bool ok = true;
            foreach( FeatureLine feature in aLines )
            {
               SaveLine( db, aTableName, feature, srsID );

               if( aProgressReporter.IsCancelRequested( ) )
               {
                  ok = false;
                  break;
               }

               aProgressReporter.IncrementProgress( 1 );
            }

            db.Close( );

            return ok;
         }
         return false;
      }

      // ----------------------------------------------------------------------

      private static bool SaveAreas( string aFilename, string aTableName, AreaList aAreas, Rectangle2Dd aExportBounds, IProgressReporter aProgressReporter )
      {
         // Follows the same sequence as SavePoints for polygons registered as "POLYGON";
         // GeometryFromArea writes islands as inner rings.
         GeoPackageDatabase db = new GeoPackageDatabase( );
         if( db.Open( aFilename ) )
         {
            int srsID = -1;
            if( !db.AddSpatialRef( CoordinateTransforms.GlobalProjection, ref srsID ) )
               { db.Close( ); return false; }

            GeoPackageDatabase.AttributeTypeList attrTypeList = CreateAttributeTypeList( new FeatureList( aAreas ) );

            if( !db.CreateFeatureTable( aTableName, WkbGeometry.GeometryType.Polygon, attrTypeList ) )
               { db.Close( ); return false; }

            if( !db.AddUserDataTable( aTableName, GeoPackageDatabase.TableGeometryType.Vector, srsID, aExportBounds ) )
               { db.Close( ); return false; }

            if( !db.RegisterGeometry( aTableName, "geometry", "POLYGON", srsID ) )
               { db.Close( ); return false; }

            bool ok = true;
            foreach( FeatureArea feature in aAreas )
            {
               SaveArea( db, aTableName, feature, srsID );

               if( aProgressReporter.IsCancelRequested( ) )
               {
                  ok = false;
                  break;
               }

               aProgressReporter.IncrementProgress( 1 );
            }

            db.Close( );

            return ok;
         }
         return false;
      }

      // ----------------------------------------------------------------------

      private static bool SavePoint( GeoPackageDatabase aDB, string aTableName, FeaturePoint aPoint, int aSrsID )
      {
         // Builds one blob, the GeoPackage binary header followed by the WKB point in
         // little-endian order, and stores it with the point's attributes; if either write fails,
         // no row is added and false is returned.
         bool ok = false;

         AttrValueList attrValues = aPoint.GetAttributeValuePairs( );
         byte byteOrder = WkbGeometry.LittleEndian;
         WkbPoint geometry = GeometryFromPoint( aPoint );

         using( BinaryWriter writer = new BinaryWriter( new MemoryStream( ) ) )
         {
            if( GeoPackageDatabase.WriteGeoPackageBinaryHeader( writer, aSrsID, geometry, byteOrder ) &&
                geometry.Save( writer, byteOrder ) )
            {
               // The stream length covers header and body together; the stream is rewound before
               // reading because the writer left it positioned at the end.
               int dataSize = (int)writer.BaseStream.Length;
               byte[] featureData = new byte[dataSize];
               writer.BaseStream.Seek( 0, SeekOrigin.Begin );
               writer.BaseStream.Read( featureData, 0, dataSize );

               ok = aDB.AddFeatureData( aTableName, attrValues, featureData );
            }
         }

         return ok;
      }

      // ----------------------------------------------------------------------

      private static bool SaveLine( GeoPackageDatabase aDB, string aTableName, FeatureLine aLine, int aSrsID )
      {
         // Same as SavePoint, with the line converted by GeometryFromLine.
         bool ok = false;

         AttrValueList attrValues = aLine.GetAttributeValuePairs( );
         byte byteOrder = WkbGeometry.LittleEndian;
         WkbLineString geometry = GeometryFromLine( aLine );

         using( BinaryWriter writer = new BinaryWriter( new MemoryStream( ) ) )
         {
            if( GeoPackageDatabase.WriteGeoPackageBinaryHeader( writer, aSrsID, geometry, byteOrder ) &&
                geometry.Save( writer, byteOrder ) )
            {
               int dataSize = (int)writer.BaseStream.Length;
               byte[] featureData = new byte[dataSize];
               writer.BaseStream.Seek( 0, SeekOrigin.Begin );
               writer.BaseStream.Read( featureData, 0, dataSize );

               ok = aDB.AddFeatureData( aTableName, attrValues, featureData );
            }
         }

         return ok;
      }

      // ----------------------------------------------------------------------

      private static bool SaveArea( GeoPackageDatabase aDB, string aTableName, FeatureArea aArea, int aSrsID )
      {
         // Same as SavePoint, with the area and its islands converted by GeometryFromArea.
         bool ok = false;

         AttrValueList attrValues = aArea.GetAttributeValuePairs( );
         byte byteOrder = WkbGeometry.LittleEndian;
         WkbPolygon geometry = GeometryFromArea( aArea );

         using( BinaryWriter writer = new BinaryWriter( new MemoryStream( ) ) )
         {
            if( GeoPackageDatabase.WriteGeoPackageBinaryHeader( writer, aSrsID, geometry, byteOrder ) &&
                geometry.Save( writer, byteOrder ) )
            {
               int dataSize = (int)writer.BaseStream.Length;
               byte[] featureData = new byte[dataSize];
               writer.BaseStream.Seek( 0, SeekOrigin.Begin );
               writer.BaseStream.Read( featureData, 0, dataSize );

               ok = aDB.AddFeatureData( aTableName, attrValues, featureData );
            }
         }

         return ok;
      }

      // ----------------------------------------------------------------------

      private class AttributeTypeValue
      {
         /// <summary>
         /// Pairs an attribute column type with a value kept as text.
         /// </summary>
         public GeoPackageDatabase.AttributeType mType;
         public String mValue;

         public AttributeTypeValue( GeoPackageDatabase.AttributeType aType, string aValue )
         {
            mType = aType;
            mValue = aValue;
         }
      }

      // ----------------------------------------------------------------------

      private static GeoPackageDatabase.AttributeType CreateAttributeType( AttrValue aAttr )
      {
         // The column name goes through CleanUpAttrName, and its data type is inferred from this
         // one value.
         GeoPackageDatabase.AttributeType type = new GeoPackageDatabase.AttributeType( );
         type.mName = GeoPackageDatabase.CleanUpAttrName( aAttr.Name );
         type.SetTypeFromValue( aAttr.Value );
         return type;
      }

      // ----------------------------------------------------------------------

      private static GeoPackageDatabase.AttributeTypeList CreateAttributeTypeList( FeatureList aFeatures )
      {
         // Builds a single column list for all features of a table, so an attribute name met again
         // adds no new column.
         GeoPackageDatabase.AttributeTypeList attrList = new GeoPackageDatabase.AttributeTypeList( );

         foreach( Feature feature in aFeatures)
         {
            AttrValueList valueList = feature.GetAttributeValuePairs( );
            foreach( AttrValue attr in valueList )
            {
               // Attributes with no name, or named fid or geometry in any letter case, are
               // skipped; the geometry column is created separately under "geometry".
               if( !String.IsNullOrEmpty( attr.Name ) &&
                   string.Compare( attr.Name, "fid", true ) != 0 &&
                   string.Compare( attr.Name, "geometry", true ) != 0 )
               {
                  GeoPackageDatabase.AttributeType type = CreateAttributeType( attr );

                  // check if same type already in list
                  GeoPackageDatabase.AttributeType similarAttrType = attrList.GetSimilar( type );
                  // When GetSimilar finds an existing column, a string column is widened to the
                  // longest value seen, so values "ab" and then "abcde" leave its width at least
                  // 5; an existing column never changes its data type here.
                  if( similarAttrType != null )
                  {
                     if( similarAttrType.mDataType == GeoPackageDatabase.AttributeDataType.String &&
                         attr.Value.Length > similarAttrType.mWidth )
                     {
                        similarAttrType.mWidth = attr.Value.Length;
                     }
                  }
                  else
                  {
                     attrList.Add( type );
                  }
               }
            }
         }

         return attrList;
      }

      // ----------------------------------------------------------------------

      private static WkbPoint GeometryFromPoint( FeaturePoint aPoint )
      {
         // Uses the point's global position, matching the global projection registered for the
         // table; Z is written only when the point has an elevation.
         WkbPoint wkbPoint = new WkbPoint( );

         Point2Dd pos = aPoint.GetPositionGlobal( );
         wkbPoint.SetX( pos.X );
         wkbPoint.SetY( pos.Y );

         if( aPoint.HasElevation( ) )
         {
            float z = aPoint.GetElevation( );
            wkbPoint.SetZ( z );
         }

         return wkbPoint;
      }

      // ----------------------------------------------------------------------

      private static WkbLineString GeometryFromLine( FeatureLine aLine )
      {
         WkbLineString wkbLineString = new WkbLineString( );

         VertexList points = aLine.GetVertexList( );
         wkbLineString.SetVerticesXY( points.GetPointList( ) );

         // Elevations are copied from float to double only when the vertex list carries them;
         // otherwise the line string stays 2D.
         if( points.HasElevList( ) )
         {
            ElevList elev = points.GetElevList( );
            CoordinateList z = new CoordinateList( elev.Count );
            for( int i = 0; i < elev.Count; ++i )
            {
               z.Add( elev[i] );
            }
            wkbLineString.SetVerticesZ( z );
         }

         return wkbLineString;
      }

      // ----------------------------------------------------------------------

      private static WkbPolygon GeometryFromArea( FeatureArea aArea )
      {
         // The outer ring is added first and the islands follow as inner rings, matching WKB,
         // where a polygon's first ring is its exterior.
         WkbPolygon wkbPolygon = new WkbPolygon( );

         WkbPolygon.Ring wkbOuterRing = new WkbPolygon.Ring( );

         VertexList points = aArea.GetVertexList( );
         wkbOuterRing.SetVerticesXY( points.GetPointList( ) );

         if( points.HasElevList( ) )
         {
            ElevList elev = points.GetElevList( );
            CoordinateList z = new CoordinateList( elev.Count );
            for( int i = 0; i < elev.Count; ++i )
            {
               z.Add( elev[i] );
            }
            wkbOuterRing.SetVerticesZ( z );
         }

         wkbPolygon.AddRing( wkbOuterRing );

         FeatureArea.IslandList islands = aArea.GetIslands( );
         foreach( FeatureArea island in islands )
         {
            WkbPolygon.Ring wkbInnerRing = new WkbPolygon.Ring( );

            VertexList islandPoints = island.GetVertexList( );
            wkbInnerRing.SetVerticesXY( islandPoints.GetPointList( ) );

            // Each island contributes its own elevation list, if it has one, independently of the
            // outer ring.
            if( islandPoints.HasElevList( ) )
            {
               ElevList islandElev = islandPoints.GetElevList( );
               CoordinateList z = new CoordinateList( islandElev.Count );
               for( int i = 0; i < islandElev.Count; ++i )
               {
                  z.Add( islandElev[i] );
               }
               wkbInnerRing.SetVerticesZ( z );
            }

            wkbPolygon.AddRing( wkbInnerRing );
         }

         return wkbPolygon;
      }

   }
}
