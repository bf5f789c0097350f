using System;
using System.Runtime.InteropServices;
using Android.Graphics;
namespace WelvaZo.Core
{
    /// <summary>
    /// GeoExpress interop definitions
    /// </summary>
    public static class MrSidRasterLib
    {
        /// <summary>
        /// Native calls that return a UInt32 status report success with this value; any other value
        /// is a failure code from the native library and should be checked before using out
        /// parameters.
        /// </summary>
        public const UInt32 StatusSuccess = 0;

        /// <summary>
        /// Pixel encoding and channel interpretation
        /// </summary>
        public enum ColorSpace
        {
            /// <summary>
            /// Values are bit-packed: the low byte appears to select the variant and the next byte
            /// the base channel count, so 0x0301 is a three-channel layout. Zero is the marker for
            /// an unusable image.
            /// </summary>
            LTI_COLORSPACE_INVALID = 0x000,             //!< invalid color space

            //non alpha (single/multi-channel) types

            LTI_COLORSPACE_MASK_ALPHA = 0x010000,                                                       //!< mask color space (for alpha channels)
            /// <summary>
            /// Adding this flag to an alpha layout gives its pre-multiplied form; it occupies a
            /// separate bit from the plain alpha flag, so both can be set at once.
            /// </summary>
            LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED = 0x020000,                                        //!< mask color space (for alpha channels - pre-multiplied)

            LTI_COLORSPACE_GRAYSCALE = 0x0101,          //!< 1 channel,  gray
            LTI_COLORSPACE_PALETTE = 0x0102,            //!< 1 channel,  indirect color - RGB values are mapped through a color table/palette/lut - this format is NOT SUPPORTED
            LTI_COLORSPACE_RGB = 0x0301,                //!< 3 channels, red/green/blue
            LTI_COLORSPACE_CMY = 0x0302,                //!< 3 channels, cyan/magenta/yellow
            LTI_COLORSPACE_YIQ = 0x0303,                //!< 3 channels, luma/in-phase/quadrature
            LTI_COLORSPACE_RGBK = 0x0401,               //!< 4 channels, red/green/blue/black
            LTI_COLORSPACE_CMYK = 0x0402,               //!< 4 channels, cyan/magenta/yellow/black
            LTI_COLORSPACE_YIQK = 0x0403,               //!< 4 channels, luma/in-phase/quadrature/black
            /// <summary>
            /// The 0xFF channel byte does not give a count; the real number of bands must come from
            /// GetNumBands.
            /// </summary>
            LTI_COLORSPACE_MULTISPECTRAL = 0xFF01,      //!< any number of channels

            //alpha (single/multi-channel) types , channels are bits 0 - 15
            LTI_COLORSPACE_GRAYSCALEA = LTI_COLORSPACE_GRAYSCALE + LTI_COLORSPACE_MASK_ALPHA,    //!< 2 channels, gray + alpha
            /// <summary>
            /// Built from GRAYSCALEA rather than GRAYSCALE, so both alpha bits are set: 0x0101 +
            /// 0x010000 + 0x020000 = 0x030101. Testing for alpha with the plain mask still matches
            /// the pre-multiplied forms.
            /// </summary>
            LTI_COLORSPACE_GRAYSCALEA_PM = LTI_COLORSPACE_GRAYSCALEA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,    //!< 2 channels, gray + pre-multiplied alpha
            LTI_COLORSPACE_RGBA = LTI_COLORSPACE_RGB + LTI_COLORSPACE_MASK_ALPHA,                //!< 4 channels, red/green/blue + alpha
            /// <summary>
            /// Same pattern as above: 0x0301 + 0x010000 + 0x020000 = 0x030301.
            /// </summary>
            LTI_COLORSPACE_RGBA_PM = LTI_COLORSPACE_RGBA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
            LTI_COLORSPACE_CMYA = LTI_COLORSPACE_CMY + LTI_COLORSPACE_MASK_ALPHA,                //!< 4 channels, cyan/magenta/yellow + alpha
            LTI_COLORSPACE_CMYA_PM = LTI_COLORSPACE_CMYA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
            LTI_COLORSPACE_YIQA = LTI_COLORSPACE_YIQ + LTI_COLORSPACE_MASK_ALPHA,                //!< 4 channels, luma/in-phase/quadrature + alpha
            LTI_COLORSPACE_YIQA_PM = LTI_COLORSPACE_YIQA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
            LTI_COLORSPACE_RGBKA = LTI_COLORSPACE_RGBK + LTI_COLORSPACE_MASK_ALPHA,              //!< 5 channels, red/green/blue/black + alpha
            LTI_COLORSPACE_RGBKA_PM = LTI_COLORSPACE_RGBKA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
            LTI_COLORSPACE_CMYKA = LTI_COLORSPACE_CMYK + LTI_COLORSPACE_MASK_ALPHA,              //!< 5 channels, cyan/magenta/yellow/black + alpha
            LTI_COLORSPACE_CMYKA_PM = LTI_COLORSPACE_CMYKA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
            LTI_COLORSPACE_YIQKA = LTI_COLORSPACE_YIQK + LTI_COLORSPACE_MASK_ALPHA,              //!< 5 channels, luma/in-phase/quadrature/black + alpha
            LTI_COLORSPACE_YIQKA_PM = LTI_COLORSPACE_YIQKA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
            LTI_COLORSPACE_MULTISPECTRALA = LTI_COLORSPACE_MULTISPECTRAL + LTI_COLORSPACE_MASK_ALPHA,    //!< any number of channels + alpha
            LTI_COLORSPACE_MULTISPECTRALA_PM = LTI_COLORSPACE_MULTISPECTRALA + LTI_COLORSPACE_MASK_ALPHA_PRE_MULTIPLIED,
        }

    /// <param name="aImageHandle">Handle to the image.</param>
    [DllImport(dllName, EntryPoint = "ltic_openJP2ImageFile")]
    public static extern UInt32 OpenJP2ImageFile(out IntPtr aImageHandle, string aFilename);

    /// <param name="aImageHandle">Handle to the image. It is safe to pass <code>INVALID_HANDLE_VALUE</code> (-1) to the function.</param>
    [DllImport(dllName, EntryPoint = "ltic_closeImage")]
    public static extern UInt32 CloseImage(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the highest zoom width, or 0 if the image is invalid.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getWidth")]
    public static extern UInt32 GetWidth(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the highest zoom height, or 0 if the image is invalid.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getHeight")]
    public static extern UInt32 GetHeight(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the color space of the image.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getColorSpace")]
    public static extern ColorSpace GetColorSpace(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the number of bands in the image.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getNumBands")]
    public static extern UInt16 GetNumBands(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the data type of the imageset bands.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getDataType")]
    public static extern DataType GetDataType(IntPtr aImageHandle);
    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the minimum magnification of the image.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getMinMagnification")]
    public static extern double GetMinMagnification(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the maximum magnification of the image.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getMaxMagnification")]
    public static extern double GetMaxMagnification(IntPtr aImageHandle);

    #region Geometry information

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the x (horizontal) coordinate of the upper left hand corner of the source image as a 
    /// double precision floating point number.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getGeoXOrigin")]
    public static extern double GetGeoXOrigin(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the y (vertical) coordinate of the upper left hand corner of the source image as a
    /// double precision floating point number.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getGeoYOrigin")]
    public static extern double GetGeoYOrigin(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the pixel resolution of the lowest resolution layer in the x (horizontal)
    /// direction as a double precision floating point number.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getGeoXResolution")]
    public static extern double GetGeoXResolution(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the pixel resolution of the lowest resolution layer in the y (vertical)
    /// direction as a double precision floating point number.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getGeoYResolution")]
    public static extern double GetGeoYResolution(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the (horizontal) rotation angle of the of the lowest resolution layer as a double
    /// precision floating point number.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getGeoXRotation")]
    public static extern double GetGeoXRotation(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the (vertical) rotation angle of the of the lowest resolution layer as a double
    /// precision floating point number.</returns>
    [DllImport(dllName, EntryPoint = "ltic_getGeoYRotation")]
    public static extern double GetGeoYRotation(IntPtr aImageHandle);

    #endregion

    #region Decoding

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <param name="aUpperLeftX">The x (horizontal) coordinate of the zoom's upper left hand corner.</param>
    /// <param name="aUpperLeftY">The y (vertical) coordinate of the zoom's upper left hand corner.</param>
    /// <param name="aWidth">The zoom's scaled width.</param>
    /// <param name="aHeight">The zoom's scaled height.</param>
    /// <param name="aMagnification">The zoom magnification is a value that is 100 times the zoom's horizontal scale factor.
    /// Thus it ranges from 0.01 being most zoomed out to a value equal to 100 * GetWidth() / aWidth if zoomed in.
    /// Other than 0.01, magnification can be any value.  With supplied values for aUpperLeftX, aUpperLeftY,
    /// aWidth, and aHeight, it is the zoom parameter that completely describes the zoom.</param>
    /// <param name="aBuffers">output buffers.</param>
    /// <returns>Returns a status code, StatusSuccess if the decode succeeded.</returns>
    [DllImport(dllName, EntryPoint = "ltic_decode")]
    public static extern UInt32 Decode(IntPtr aImageHandle, double aUpperLeftX, double aUpperLeftY, double aWidth,
                                                 double aHeight, double aMagnification, IntPtr[] aBuffers);

    #endregion
    /// <summary>
    /// Data type of the LT_IMAGE_BUFFER.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// These numbers are passed across the native boundary, so they must stay equal to the
        /// native library's codes; renumbering breaks decoding.
        /// </summary>
        LTI_DATATYPE_INVALID = 0x00,     //!< invalid type

        /// <summary>
        /// Each sample of this type takes one byte, so a decode buffer needs width * height bytes
        /// per band.
        /// </summary>
        LTI_DATATYPE_UINT8 = 0x01,       //!< unsigned char - byte   in C# - unsigned 8-bit
        LTI_DATATYPE_SINT8 = 0x02,       //!< signed char   - sbyte  in C# - signed 8-bit

        /// <summary>
        /// Two bytes per sample; size decode buffers as width * height * 2 per band.
        /// </summary>
        LTI_DATATYPE_UINT16 = 0x03,      //!< unsigned short - ushort     in C# - unsigned 16-bit
        LTI_DATATYPE_SINT16 = 0x04,      //!< signed short   - short      in C# - signed 16-bit

        /// <summary>
        /// Four bytes per sample; size decode buffers as width * height * 4 per band.
        /// </summary>
        LTI_DATATYPE_UINT32 = 0x05,      //!< unsigned int - uint      in C# - unsigned 32-bit
        LTI_DATATYPE_SINT32 = 0x06,      //!< signed int   - int, int  in C# - signed 32-bit

        /// <summary>
        /// Four bytes per sample, same size as the 32-bit integer types but read as floating point.
        /// </summary>
        LTI_DATATYPE_FLOAT32 = 0x07,     //!< float   - float  in C# - signed 32-bit float
        /// <summary>
        /// Eight bytes per sample; size decode buffers as width * height * 8 per band.
        /// </summary>
        LTI_DATATYPE_FLOAT64 = 0x08,     //!< double  - double in C# - signed 64-bit float
    }

    /// <summary>
    /// Data types supported for embedded metadata.
    /// </summary>
    public enum MetadataDataType
    {
        /// <summary>
        /// The metadata codes differ from DataType for the float types (0x09 and 0x0A against 0x07
        /// and 0x08), so a value from one enum cannot be cast to the other.
        /// </summary>
        LTI_METADATA_DATATYPE_INVALID = 0x00,      //!< invalid type

        LTI_METADATA_DATATYPE_UINT8 = 0x01,        //!< unsigned 8-bit: 8u/unsigned char
        LTI_METADATA_DATATYPE_SINT8 = 0x02,        //!< signed 8-bit: 8s/char

        LTI_METADATA_DATATYPE_UINT16 = 0x03,       //!< unsigned 16-bit: 16u/unsigned short
        LTI_METADATA_DATATYPE_SINT16 = 0x04,       //!< signed 16-bit: 16s/short

        LTI_METADATA_DATATYPE_UINT32 = 0x05,       //!< unsigned 32-bit: 32u/unsigned int
        LTI_METADATA_DATATYPE_SINT32 = 0x06,       //!< signed 32-bit: 32s/int

        /// <summary>
        /// Values 0x07 and 0x08 are skipped here; a record reporting one of them has no matching
        /// member.
        /// </summary>
        LTI_METADATA_DATATYPE_FLOAT32 = 0x09,      //!< signed 32-bit float: 32f/float
        LTI_METADATA_DATATYPE_FLOAT64 = 0x0A,      //!< double: 64f/double

        /// <summary>
        /// Record data of this type is text; its length comes from the record's dimensions rather
        /// than from a terminator guaranteed here.
        /// </summary>
        LTI_METADATA_DATATYPE_ASCII = 0x0B,        //!< ASCII character string.

        // Record types that MrSidMetadataReader names and skips, except DMS angles read as FLOAT64.
        LTI_METADATA_DATATYPE_FLOAT64_DMS = 0x0C,  //!< double: angle in packed DMS
        LTI_METADATA_DATATYPE_ASCII_NULL = 0x0D,   //!< zero-terminated ASCII string
        LTI_METADATA_DATATYPE_DATE = 0x0E,         //!< date text
        LTI_METADATA_DATATYPE_BOOL = 0x0F,         //!< boolean

        /// <summary>
        /// One past the highest used code, so valid types are below this value; it is a bound, not
        /// a type.
        /// </summary>
        LTI_METADATA_TYPE_LAST = 0x10
    }

    #region Embedded Metadata
    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <returns>Returns the number of records in the USER METADATA AREA, or 0 if no metadata records exists. </returns>
    [DllImport(dllName, EntryPoint = "ltic_getNumMetadataRecords")]
    public static extern UInt32 GetNumMetadataRecords(IntPtr aImageHandle);

    /// <param name="aImageHandle">Handle to the target image.</param>
    /// <param name="aRecordNum">The zero-indexed metadata record to retrieve, ranging from 0 to GetNumMetadataRecords()-1.</param>
    /// <param name="aTag">[out] The metadata record's tag.</param>
    /// <param name="aDataType">[out] The data type.</param>
    /// <param name="aNumDim">[out] The number of dimensions.</param>
    /// <param name="aDims">[out] The library's own array of UInt32's of length NumDim size describing the record's dimensions.</param>
    /// <param name="aData">[out] The library's own copy of the record's user-defined data.</param>
    /// <returns>
    /// Returns a status code, StatusSuccess if the metadata record was retrieved.
    /// </returns>
    [DllImport(dllName, EntryPoint = "ltic_getMetadataRecord")]
    public static extern UInt32 GetMetadataRecord(IntPtr aImageHandle, UInt32 aRecordNum, out IntPtr aTag, out UInt32 aDataType, out UInt32 aNumDim, out IntPtr aDims, out IntPtr aData);

    #endregion Embedded Metadata
    #region Declarations

    /// <summary>
    /// Resolved by the runtime loader as the native library name, so the shared object must be
    /// packaged with this base name for every DllImport above to bind.
    /// </summary>
    private const string dllName = "ltidsdk";

    #endregion
}

}
