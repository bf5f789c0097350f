/*
 * Base for WKB geometry objects: it reads and writes the five-byte WKB header, which is a
 * byte-order marker followed by a 32-bit type code, and tracks Z and M as bits in mFlags.
 * ReadGeometry peeks at the header without consuming it, builds the matching point, line string or
 * polygon subclass, and lets that subclass's Load read the full record. A subclass can call
 * ReadHeader to set the flags and learn whether later numbers need byte swapping.
 * GeoTypeValToGeoType maps the ISO, old 2.5D-bit and M-bit forms of the type code onto the
 * GeometryType enum, where Z is marked by the high bit, and WriteHeader emits the subclass's ISO
 * type code.
 */
using System;
using System.IO;

namespace WelvaZo.Core
{
   public abstract class WkbGeometry
   {

      public class Envelope
      {
         public Envelope( )
         {
            mMinX = 0;
            mMaxX = 0;
            mMinY = 0;
            mMaxY = 0;
            mMinZ = 0;
            mMaxZ = 0;
         }

         public double mMinX;
         public double mMaxX;
         public double mMinY;
         public double mMaxY;
         public double mMinZ;
         public double mMaxZ;
      }


      /// <summary>
      /// ISO codes put Z in the 1000s, M in the 2000s and both in the 3000s; plain Z types are held
      /// as the base code with the high bit set (Point25D is 0x80000001), because
      /// GeoTypeValToGeoType folds 1001 to 1007 into that form.
      /// </summary>
      public enum GeometryType : uint
      { 
         Geometry = 0,
         Point = 1,
         LineString,
         Polygon,
         PointM = 2001,
         LineStringM,
         PolygonM,
         PointZM = 3001,
         LineStringZM,
         PolygonZM,
         Point25D = 0x80000001,
         LineString25D,
         Polygon25D
      }


      public WkbGeometry( )
      {
         mFlags = 0;
      }


      public abstract GeometryType GetGeometryType( );
      public abstract uint GetIsoGeometryTypeVal( );


      /// <summary>
      /// Set from the type code by ReadHeader or by Set3D; Set3D and SetMeasured only add bits, and
      /// only ReadHeader clears them.
      /// </summary>
      public bool Is3D( )
      {
         return ( mFlags & OGR_G_3D ) != 0;
      }

      public bool IsMeasured( )
      {
         return ( mFlags & OGR_G_MEASURED ) != 0;
      }

      public void Set3D( )
      {
         mFlags |= OGR_G_3D;
      }

      public void SetMeasured( )
      {
         mFlags |= OGR_G_MEASURED;
      }


      /// <summary>
      /// Byte-order marker values at the start of every WKB record: 0 for big-endian and 1 for
      /// little-endian.
      /// </summary>
      public const byte BigEndian = 0x00;
      public const byte LittleEndian = 0x01;


      public abstract bool Save( BinaryWriter aWriter, byte aByteOrder );
      public abstract Envelope GetEnvelope( );


      /// <summary>
      /// Consumes the byte-order marker and the type code, returns false on an unknown marker or if
      /// the stream ends, and reports through aSwapBytes whether later numbers in the record need
      /// swapping.
      /// </summary>
      protected bool ReadHeader( BinaryReader aReader, ref bool aSwapBytes )
      {
         try
         {
            byte byteOrder = aReader.ReadByte( );

            if( ( byteOrder != LittleEndian ) && ( byteOrder != BigEndian ) )
               return false;

            bool isLittleEndian = byteOrder == LittleEndian;
            aSwapBytes = BitConverter.IsLittleEndian && !isLittleEndian;

            uint geoTypeVal = aReader.ReadUInt32( );
            if( aSwapBytes )
               geoTypeVal = BitUtils.SwapBytes( geoTypeVal );

            GeometryType geoType = GeoTypeValToGeoType( geoTypeVal );

            // Flags are rebuilt from the type code, so an object that is read again keeps no Z or
            // M bit from an earlier read.
            mFlags = 0;

            if( HasZ( geoType ) )
               mFlags |= OGR_G_3D;

            if( HasM( geoType ) )
               mFlags |= OGR_G_MEASURED;

            return true;
         }
         catch
         {
            // do nothing, false will be returned
         }

         return false;
      }


      /// <summary>
      /// Writes the marker and the subclass's ISO type code, swapped under the same test ReadHeader
      /// uses; any writer exception gives false.
      /// </summary>
      protected bool WriteHeader( BinaryWriter aWriter, byte aByteOrder )
      {
         try
         {
            bool isLittleEndian = aByteOrder == LittleEndian;
            bool swapBytes = BitConverter.IsLittleEndian && !isLittleEndian;

            aWriter.Write( aByteOrder );

            uint geoTypeVal = GetIsoGeometryTypeVal( );
            if( swapBytes )
               geoTypeVal = BitUtils.SwapBytes( geoTypeVal );

            aWriter.Write( geoTypeVal );

            return true;
         }
         catch
         {
            // do nothing, false will be returned
         }

         return false;
      }


      // abstract class cannot be instantiated itself
      public static WkbGeometry ReadGeometry( BinaryReader aReader )
      {
         // Returns null when the header cannot be peeked, when the type is not point, line string
         // or polygon (flat or 2.5D), or when the subclass Load fails, so M and ZM types yield
         // null.
         GeometryType geoType = GeometryType.Geometry;

         if( !PeekGeometryType( aReader, ref geoType ) )
            return null;

         WkbGeometry geometry = null;

         switch( geoType )
         {
            case GeometryType.Point:
            case GeometryType.Point25D:
               geometry = new WkbPoint( );
               break;

            case GeometryType.LineString:
            case GeometryType.LineString25D:
               geometry = new WkbLineString( );
               break;

            case GeometryType.Polygon:
            case GeometryType.Polygon25D:
               geometry = new WkbPolygon( );
               break;
         }

         if( geometry != null && !geometry.Load( aReader ) )
            geometry = null;

         return geometry;
      }


      /// <summary>
      /// Gives the geometry name for the three supported types, flat or 2.5D, and an empty string
      /// for any other type.
      /// </summary>
      public static string GeometryTypeToString( GeometryType aGeoType )
      {
         switch( aGeoType )
         {
            case GeometryType.Point:
            case GeometryType.Point25D:
               return "POINT";
            case GeometryType.LineString:
            case GeometryType.LineString25D:
               return "LINESTRING";
            case GeometryType.Polygon:
            case GeometryType.Polygon25D:
               return "POLYGON";
         }

         return "";
      }


      protected abstract bool Load( BinaryReader aReader );


      /// <summary>
      /// Reads the header to learn the type and then restores the stream position in every case, so
      /// the chosen subclass reads the record from its first byte; this requires a seekable stream.
      /// </summary>
      private static bool PeekGeometryType( BinaryReader aReader, ref GeometryType aGeoType )
      {
         bool ok = false;
         long origPos = aReader.BaseStream.Position;

         try
         {
            byte byteOrder = aReader.ReadByte( );

            if( ( byteOrder == LittleEndian ) || ( byteOrder == BigEndian ) )
            {
               bool isLittleEndian = byteOrder == LittleEndian;
               bool swapBytes = BitConverter.IsLittleEndian && !isLittleEndian;

               uint geoTypeVal = aReader.ReadUInt32( );

               if( swapBytes )
                  geoTypeVal = BitUtils.SwapBytes( geoTypeVal );

               aGeoType = GeoTypeValToGeoType( geoTypeVal );

               ok = true;
            }
         }
         catch
         {
            // do nothing, ok = false
         }

         aReader.BaseStream.Position = origPos;

         return ok;
      }


      /// <summary>
      /// Examples: 0x80000002 is masked to 2, plus 1000 gives 1002, which passes the range test and
      /// is folded back to 2 with the high bit, i.e. LineString25D. 0xC0000001 loses bit 30 and
      /// then the high bit and ends as 1 + 1000 + 2000 = 3001, PointZM. 1003 becomes Polygon25D.
      /// Codes outside 1 to 17 within their band, such as 18 or 2000, return Geometry.
      /// </summary>
      private static GeometryType GeoTypeValToGeoType( uint aGeoTypeVal )
      {
         bool has25DBit = false, hasMBit = false;

         // Since the non-iso-standard codes seem weird, normalize with
         //  the Z bit like most of the others for GeometryType handling.

         if( ( aGeoTypeVal & 0x40000000 ) != 0 ) // bit 30 flags measured geometries
         {
            aGeoTypeVal &= ( ~0x40000000u );  // unset the M flag
            hasMBit = true;
         }
         if( ( aGeoTypeVal & WKB25DBitInternalUse ) != 0 )  // Old OGR 2.5D style.
         {
            aGeoTypeVal &= 0xFF;              // keep only the base geometry type
            has25DBit = true;
         }
         if( ( aGeoTypeVal & 0x8000 ) != 0 ) // SDE84+ style.
         {
            aGeoTypeVal &= 0xFF;              // keep only the base geometry type
            has25DBit = true;
         }
         if( has25DBit )
         {
            aGeoTypeVal += 1000;  // set the Z bit
         }
         if( hasMBit )
         {
            aGeoTypeVal += 2000; // set the M bit
         }
         if( ( aGeoTypeVal == 0 || aGeoTypeVal > 17 ) && // base geometry types
             ( aGeoTypeVal <= 1000 || aGeoTypeVal > 1017 ) && // Z geometries
             ( aGeoTypeVal <= 2000 || aGeoTypeVal > 2017 ) && // M geometries
             ( aGeoTypeVal <= 3000 || aGeoTypeVal > 3017 ) ) // ZM geometries
         {
            return GeometryType.Geometry;
         }

         // convert Z-based coordinate type to flags
         if( aGeoTypeVal >= 1001 && aGeoTypeVal <= 1007 )
         {
            aGeoTypeVal -= 1000; // terrible hack to make geometry type 1-7 again
            aGeoTypeVal |= WKB25DBitInternalUse; // but now we know it's 3D
         }

         return (GeometryType)aGeoTypeVal;
      }


      /// <summary>
      /// Z is signalled either by the high bit left by GeoTypeValToGeoType or by an ISO code in the
      /// 1000s or 3000s.
      /// </summary>
      private static bool HasZ( GeometryType aGeoType )
      {
         uint geoTypeVal = (uint)aGeoType;
         if( ( geoTypeVal & WKB25DBitInternalUse ) != 0 )
         {
            return true;
         }
         if( geoTypeVal >= 1000 && geoTypeVal < 2000 )
         {
            return true;
         }
         if( geoTypeVal >= 3000 && geoTypeVal < 4000 )
         {
            return true;
         }
         return false;
      }


      /// <summary>
      /// M is signalled only by ISO codes in the 2000s or 3000s, so both PointM (2001) and PointZM
      /// (3001) qualify.
      /// </summary>
      private static bool HasM( GeometryType aGeoType )
      {
         uint geoTypeVal = (uint)aGeoType;
         if( geoTypeVal >= 2000 && geoTypeVal < 3000 )
         {
            return true;
         }
         if( geoTypeVal >= 3000 && geoTypeVal < 4000 )
         {
            return true;
         }
         return false;
      }


      protected const uint OGR_G_NOT_EMPTY_POINT = 1;
      /// <summary>
      /// Bit values kept in mFlags; 3D and measured can be set together.
      /// </summary>
      protected const uint OGR_G_3D = 2;
      protected const uint OGR_G_MEASURED = 4;
      /// <summary>
      /// High bit used in GeometryType to mark Z in the Point25D, LineString25D and Polygon25D
      /// members.
      /// </summary>
      private const uint WKB25DBitInternalUse = 0x80000000;


      protected uint mFlags;
   }
}
