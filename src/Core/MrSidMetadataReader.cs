/*
 * Opens a JPEG 2000 file through MrSidRasterLib, copies its numeric metadata records into managed
 * memory once during construction, and closes the image again. Later GetValue calls only search
 * that in-memory list by tag, so a reader's contents are fixed when it is built. A missing file or
 * a failed open leaves no list, and every lookup then returns false.
 */
using System;
using System.Runtime.InteropServices;

namespace WelvaZo.Core
{
	/// <summary>
	/// Read and return MrSID metadata vales.
	/// </summary>
	public class MrSidMetadataReader
	{
		private class MetadataRecord
		{
			public string mTag;
			public MrSidRasterLib.MetadataDataType mDataType;
			/// <summary>
			/// Always an 8-byte buffer, whatever the type; only the first bytes for the type's size
			/// are filled and the rest stay zero.
			/// </summary>
			public byte[] mData;

			public MetadataRecord()
			{
				mTag = "";
				mDataType = MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_INVALID;
				mData = null;
			}

			public MetadataRecord( string aTag, MrSidRasterLib.MetadataDataType aDataType, byte[] aData )
			{
				mTag = aTag;
				mDataType = aDataType;
				mData = aData;
			}
		}

		private class MetadataRecordList : ListEx<MetadataRecord>
		{
			public MetadataRecordList() {}
			public MetadataRecordList( int aCapacity ) : base( aCapacity ) {}
		}

		public enum ModelType
		{
			Invalid = 0,
			Projected = 1,
			Geographic = 2,
			Geocentric = 3
		}


		/// <summary>
		/// Stays null unless the file exists and opens with result 0; GetRecord treats null as "no
		/// records".
		/// </summary>
		private MetadataRecordList mRecords;

		/// <summary>
		/// Constructor
		/// </summary>
		public MrSidMetadataReader( string aFilename )
		{
			mRecords = null;
			Initialize( aFilename );
		}

		/// <summary>
		/// Get a UInt16 value.
		/// </summary>
		/// <param name="aTag"></param>
		/// <param name="aVal"></param>
		/// <returns></returns>
		public bool GetValue( string aTag, ref ushort aVal )
		{
			// Case-insensitive tag match; with duplicate tags, the first record loaded wins.
			MetadataRecord record = GetRecord( aTag );
			if ( record != null )
			{
				if ( MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_UINT16 == record.mDataType )
				{
					// Reads the first 2 bytes of the 8-byte buffer; any other stored type returns
					// false and leaves aVal as the caller passed it.
					aVal = BitConverter.ToUInt16( record.mData, 0 );
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Get a double value.
		/// </summary>
		/// <param name="aTag"></param>
		/// <param name="aVal"></param>
		/// <returns></returns>
		public bool GetValue( string aTag, ref double aVal )
		{
			// Both the plain and DMS float64 types decode the same 8 bytes; every other type
			// returns false and aVal is left unchanged.
			MetadataRecord record = GetRecord( aTag );
			if ( record != null )
			{
				switch ( record.mDataType )
				{
					case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_FLOAT64:
					case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_FLOAT64_DMS:
						{
							aVal = BitConverter.ToDouble( record.mData, 0 );
							return true;
						}
				}
			}

			return false;
		}

		/// <summary>
		/// Private constructors don't do anything.
		/// </summary>
		private MrSidMetadataReader()
		{
			// Blocks building a reader without a filename, since the public constructor is what
			// loads the records.
			exc.Assert( false );
		}

		/// <summary>
		/// Initialize and load metadata records
		/// </summary>
		/// <param name="aFilename"></param>
		private void Initialize( string aFilename )
		{
			// With no file, mRecords stays null and no native handle is opened, so there is
			// nothing to close.
			if ( FileSysUtils.FileExists( aFilename ) )
			{
				IntPtr imagePtr = IntPtr.Zero;
				uint result = MrSidRasterLib.OpenJP2ImageFile( out imagePtr, aFilename );
				if ( result == 0 )
				{
					// Get the record count
					uint recordCount = MrSidRasterLib.GetNumMetadataRecords( imagePtr );
					// The native count only sets the capacity; skipped or failed records leave the
					// list shorter than recordCount.
					mRecords = new MetadataRecordList( (int)recordCount );

					for ( uint i = 0; i < recordCount; ++i )
					{
						uint recordResult = 0;
						IntPtr tagPtr = IntPtr.Zero;
						uint metadataDataType = 0;
						uint tagSize = 0;
						IntPtr pDataCountPerTag = IntPtr.Zero;
						IntPtr dataPtr = IntPtr.Zero;

						// First call to get data sizes; the arrays it gives stay the library's own
						recordResult = MrSidRasterLib.GetMetadataRecord(
							imagePtr,
							i,
							out tagPtr,
							out metadataDataType,
							out tagSize,
							out pDataCountPerTag,
							out dataPtr );
						// A failed record is skipped and the loop goes on to the next index rather
						// than stopping.
						if ( recordResult == 0 )
						{
							// Get the actual record for this one
							recordResult = MrSidRasterLib.GetMetadataRecord(
								imagePtr,
								i,
								out tagPtr,
								out metadataDataType,
								out tagSize,
								out pDataCountPerTag,
								out dataPtr );
							// Only records whose tagSize is 1 and whose first count read from
							// pDataCountPerTag is 1 go on to be copied.
							if ( ( recordResult == 0 ) && ( tagSize == 1 ) && ( Marshal.ReadInt32( pDataCountPerTag ) == 1 ) )
							{
								MrSidRasterLib.MetadataDataType dataType = (MrSidRasterLib.MetadataDataType)( (int)metadataDataType );

								switch ( dataType )
								{
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_SINT8:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_UINT8:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_SINT16:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_UINT16:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_SINT32:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_UINT32:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_FLOAT64:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_FLOAT64_DMS:
										{
											// Allocate memory for these
											byte[] data = new byte[8];
											// Final data structure load
											recordResult = MrSidRasterLib.GetMetadataRecord(
												imagePtr,
												i,
												out tagPtr,
												out metadataDataType,
												out tagSize,
												out pDataCountPerTag,
												out dataPtr );
											// Records without a tag name are dropped. The byte
											// count comes from comparing dataType with enum
											// members, so it depends on the declared order of
											// MetadataDataType: types up to SINT8 copy 1 byte, up
											// to SINT16 copy 2, up to SINT32 copy 4, and any later
											// type copies 8.
											if ( ( recordResult == 0 ) && ( tagPtr != IntPtr.Zero ) )
											{
												// The value is copied out at its type's size.
												Marshal.Copy( dataPtr, data, 0, dataType <= MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_SINT8 ? 1 :
													dataType <= MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_SINT16 ? 2 :
													dataType <= MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_SINT32 ? 4 : 8 );
												// The tag text is copied into a managed string here,
												// so the record keeps no pointer into the library's
												// memory.
												MetadataRecord record = new MetadataRecord(
													Marshal.PtrToStringAnsi( tagPtr ), dataType, data );
												mRecords.Add( record );
											}
										}
										break;

									// These types, and any type not listed in the switch, add no
									// record.
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_INVALID:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_ASCII:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_ASCII_NULL:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_DATE:
									case MrSidRasterLib.MetadataDataType.LTI_METADATA_DATATYPE_BOOL:
										{
											// We don't care about these
										}
										break;
								}
							}
						}
					}

					// Reached only after a successful open, so the handle is released once on that
					// path.
					MrSidRasterLib.CloseImage( imagePtr );
				}
			}
		}

		/// <summary>
		/// Return the record for a specified tag, or null.
		/// </summary>
		/// <param name="aTag"></param>
		/// <returns></returns>
		private MetadataRecord GetRecord( string aTag )
		{
			if ( mRecords == null )
			{
				return null;
			}
			foreach ( MetadataRecord record in mRecords )
			{
				// The linear scan is proportional to the number of kept records for every GetValue
				// call.
				if ( 0 == string.Compare( record.mTag, aTag, true ) )
				{
					return record;
				}
			}
			return null;
		}
	};
}
