/*
 * Replacement for ltidsdk (LizardTech/Extensis GeoExpress DSDK C API, "MrSID") as bound by
 * src/Core/MrSidRasterLib.cs: the 18 ltic_* calls, done over OpenJPEG (libopenjp2). Opens
 * JPEG 2000 files (.jp2 or raw codestream), reports size, bands, colour space, data type and
 * magnification range, decodes a region at a magnification into one buffer per band, and
 * takes the georeference from a world file beside the image (.j2w/.jpw/.wld) or else from a
 * GeoJP2 box (ModelTiePoint + ModelPixelScale). It reports no metadata records.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openjpeg.h>

#define EXPORT __attribute__((visibility("default")))
#define STATUS_OK 0
#define STATUS_FAIL 1

/* Data types and colour spaces as MrSidRasterLib.DataType/ColorSpace number them. */
enum { DT_INVALID, DT_UINT8, DT_SINT8, DT_UINT16, DT_SINT16, DT_UINT32, DT_SINT32 };

typedef struct
{
	char *mFilename;
	OPJ_CODEC_FORMAT mFormat;
	opj_image_t *mHeader;       /* header only: size, components */
	int mNumRes;                /* resolution levels in the codestream */
	double mGeo[6];             /* x origin, y origin, x res, y res, x rot, y rot */
} Image;

static OPJ_CODEC_FORMAT GetFormat(const char *aFilename)
{
	unsigned char lMagic[12] = { 0 };
	FILE *lFile = fopen(aFilename, "rb");
	if (!lFile)
		return OPJ_CODEC_UNKNOWN;
	size_t lRead = fread(lMagic, 1, sizeof(lMagic), lFile);
	fclose(lFile);
	if (lRead >= 12 && memcmp(lMagic, "\0\0\0\x0cjP  \r\n\x87\n", 12) == 0)
		return OPJ_CODEC_JP2;
	if (lRead >= 4 && memcmp(lMagic, "\xff\x4f\xff\x51", 4) == 0)
		return OPJ_CODEC_J2K;
	return OPJ_CODEC_UNKNOWN;
}

/* Opens a codec and stream and reads the header; the caller destroys all three. */
static int ReadHeader(Image *aImage, opj_codec_t **aCodec, opj_stream_t **aStream, opj_image_t **aHeader)
{
	opj_dparameters_t lParams;
	*aCodec = NULL;
	*aHeader = NULL;
	*aStream = opj_stream_create_default_file_stream(aImage->mFilename, OPJ_TRUE);
	if (!*aStream)
		return 0;
	*aCodec = opj_create_decompress(aImage->mFormat);
	opj_set_default_decoder_parameters(&lParams);
	return *aCodec && opj_setup_decoder(*aCodec, &lParams) && opj_read_header(*aStream, *aCodec, aHeader);
}

static void CloseCodec(opj_codec_t *aCodec, opj_stream_t *aStream, opj_image_t *aImage)
{
	if (aImage)
		opj_image_destroy(aImage);
	if (aCodec)
		opj_destroy_codec(aCodec);
	if (aStream)
		opj_stream_destroy(aStream);
}

/* World file: A (x res), D (y rot), B (x rot), E (y res), C, F (centre of the upper left pixel). */
static int ReadWorldFile(Image *aImage)
{
	static const char *sExts[] = { ".j2w", ".jpw", ".wld" };
	size_t lLen = strlen(aImage->mFilename);
	char *lName = malloc(lLen + 5);
	int lFound = 0;
	for (int i = 0; i < 3 && !lFound; i++)
	{
		strcpy(lName, aImage->mFilename);
		char *lDot = strrchr(lName, '.');
		char *lSlash = strrchr(lName, '/');
		if (lDot && (!lSlash || lDot > lSlash))
			*lDot = 0;
		strcat(lName, sExts[i]);
		FILE *lFile = fopen(lName, "r");
		if (lFile)
		{
			double v[6];
			if (fscanf(lFile, "%lf %lf %lf %lf %lf %lf", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5]) == 6)
			{
				double lGeo[6] = { v[4], v[5], v[0], v[3], v[2], v[1] };
				memcpy(aImage->mGeo, lGeo, sizeof(lGeo));
				lFound = 1;
			}
			fclose(lFile);
		}
	}
	free(lName);
	return lFound;
}

static uint32_t Get32(const unsigned char *p, int aLE) { return aLE ? (p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24) : ((uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]); }
static uint16_t Get16(const unsigned char *p, int aLE) { return aLE ? (p[0] | p[1] << 8) : (p[0] << 8 | p[1]); }
static double GetDouble(const unsigned char *p, int aLE)
{
	uint64_t lBits = aLE ? ((uint64_t)Get32(p + 4, 1) << 32 | Get32(p, 1)) : ((uint64_t)Get32(p, 0) << 32 | Get32(p + 4, 0));
	double lValue;
	memcpy(&lValue, &lBits, 8);
	return lValue;
}

/* GeoJP2: a uuid box holding a small TIFF whose first IFD has ModelPixelScale (33550) and
   ModelTiePoint (33922); only the first tie point is used, rotation is zero. */
static int ReadGeoJP2(Image *aImage)
{
	static const unsigned char sUuid[16] = { 0xb1, 0x4b, 0xf8, 0xbd, 0x08, 0x3d, 0x4b, 0x43, 0xa5, 0xae, 0x8c, 0xd7, 0xd5, 0xa6, 0xce, 0x03 };
	FILE *lFile = fopen(aImage->mFilename, "rb");
	if (!lFile)
		return 0;
	unsigned char lHdr[24];
	unsigned char *lTiff = NULL;
	uint32_t lTiffLen = 0;
	long lPos = 0;
	/* Top-level boxes only, stopping at the codestream. */
	while (!lTiff && fseek(lFile, lPos, SEEK_SET) == 0 && fread(lHdr, 1, 8, lFile) == 8)
	{
		uint32_t lLen = Get32(lHdr, 0);
		if (memcmp(lHdr + 4, "jp2c", 4) == 0 || lLen < 8)
			break;
		if (memcmp(lHdr + 4, "uuid", 4) == 0 && lLen > 24 && fread(lHdr + 8, 1, 16, lFile) == 16 && memcmp(lHdr + 8, sUuid, 16) == 0)
		{
			lTiffLen = lLen - 24;
			lTiff = malloc(lTiffLen);
			if (fread(lTiff, 1, lTiffLen, lFile) != lTiffLen)
				lTiffLen = 0;
		}
		lPos += lLen;
	}
	fclose(lFile);

	double lScale[3] = { 0 }, lTie[6] = { 0 };
	int lHave = 0;
	if (lTiffLen >= 8 && (memcmp(lTiff, "II", 2) == 0 || memcmp(lTiff, "MM", 2) == 0))
	{
		int lLE = lTiff[0] == 'I';
		uint32_t lIfd = Get32(lTiff + 4, lLE);
		uint16_t lCount = lIfd + 2 <= lTiffLen ? Get16(lTiff + lIfd, lLE) : 0;
		for (uint32_t i = 0; i < lCount && lIfd + 2 + (i + 1) * 12 <= lTiffLen; i++)
		{
			const unsigned char *lEntry = lTiff + lIfd + 2 + i * 12;
			uint16_t lTag = Get16(lEntry, lLE);
			uint32_t lNum = Get32(lEntry + 4, lLE), lOff = Get32(lEntry + 8, lLE);
			double *lDest = lTag == 33550 ? lScale : lTag == 33922 ? lTie : NULL;
			uint32_t lWant = lTag == 33550 ? 3 : 6;
			if (lDest && Get16(lEntry + 2, lLE) == 12 && lNum >= lWant && lOff + lWant * 8 <= lTiffLen)
			{
				for (uint32_t k = 0; k < lWant; k++)
					lDest[k] = GetDouble(lTiff + lOff + k * 8, lLE);
				lHave |= lTag == 33550 ? 1 : 2;
			}
		}
	}
	free(lTiff);
	if (lHave != 3 || lScale[0] == 0.0)
		return 0;
	/* Tie point (I, J) -> (X, Y) with pixels as areas; the origin is the centre of pixel (0, 0). */
	aImage->mGeo[0] = lTie[3] + (0.5 - lTie[0]) * lScale[0];
	aImage->mGeo[1] = lTie[4] - (0.5 - lTie[1]) * lScale[1];
	aImage->mGeo[2] = lScale[0];
	aImage->mGeo[3] = -lScale[1];
	aImage->mGeo[4] = aImage->mGeo[5] = 0.0;
	return 1;
}

static void FreeImage(Image *aImage)
{
	if (aImage->mHeader)
		opj_image_destroy(aImage->mHeader);
	free(aImage->mFilename);
	free(aImage);
}

EXPORT uint32_t ltic_openJP2ImageFile(void **aImageHandle, const char *aFilename)
{
	*aImageHandle = NULL;
	Image *lImage = calloc(1, sizeof(Image));
	lImage->mFilename = strdup(aFilename);
	lImage->mFormat = GetFormat(aFilename);
	opj_codec_t *lCodec = NULL;
	opj_stream_t *lStream = NULL;
	if (lImage->mFormat != OPJ_CODEC_UNKNOWN && ReadHeader(lImage, &lCodec, &lStream, &lImage->mHeader) && lImage->mHeader->numcomps > 0)
	{
		opj_codestream_info_v2_t *lInfo = opj_get_cstr_info(lCodec);
		lImage->mNumRes = (lInfo && lInfo->m_default_tile_info.tccp_info) ? (int)lInfo->m_default_tile_info.tccp_info[0].numresolutions : 1;
		opj_destroy_cstr_info(&lInfo);
		CloseCodec(lCodec, lStream, NULL);
		/* Without georeference, pixel space with y up, as the DSDK reports it. */
		double lDefault[6] = { 0.0, (double)(lImage->mHeader->y1 - lImage->mHeader->y0) - 1.0, 1.0, -1.0, 0.0, 0.0 };
		memcpy(lImage->mGeo, lDefault, sizeof(lDefault));
		if (!ReadWorldFile(lImage) && lImage->mFormat == OPJ_CODEC_JP2)
			ReadGeoJP2(lImage);
		*aImageHandle = lImage;
		return STATUS_OK;
	}
	CloseCodec(lCodec, lStream, NULL);
	FreeImage(lImage);
	return STATUS_FAIL;
}

EXPORT uint32_t ltic_closeImage(void *aImageHandle)
{
	Image *lImage = aImageHandle;
	if (!lImage || lImage == (void *)-1)
		return STATUS_OK;
	FreeImage(lImage);
	return STATUS_OK;
}

EXPORT uint32_t ltic_getWidth(void *h) { return h ? ((Image *)h)->mHeader->x1 - ((Image *)h)->mHeader->x0 : 0; }
EXPORT uint32_t ltic_getHeight(void *h) { return h ? ((Image *)h)->mHeader->y1 - ((Image *)h)->mHeader->y0 : 0; }
EXPORT uint16_t ltic_getNumBands(void *h) { return h ? (uint16_t)((Image *)h)->mHeader->numcomps : 0; }

EXPORT int32_t ltic_getColorSpace(void *h)
{
	if (!h)
		return 0;
	switch (((Image *)h)->mHeader->numcomps)
	{
		case 1: return 0x0101;              /* grayscale */
		case 2: return 0x0101 + 0x010000;   /* grayscale + alpha */
		case 3: return 0x0301;              /* RGB */
		case 4: return 0x0301 + 0x010000;   /* RGB + alpha */
		default: return 0xFF01;             /* multispectral */
	}
}

EXPORT int32_t ltic_getDataType(void *h)
{
	if (!h)
		return DT_INVALID;
	opj_image_comp_t *c = &((Image *)h)->mHeader->comps[0];
	if (c->prec <= 8)
		return c->sgnd ? DT_SINT8 : DT_UINT8;
	if (c->prec <= 16)
		return c->sgnd ? DT_SINT16 : DT_UINT16;
	return c->sgnd ? DT_SINT32 : DT_UINT32;
}

/* Each resolution level halves the size: the smallest is 1 / 2^(levels - 1). */
EXPORT double ltic_getMinMagnification(void *h) { return h ? ldexp(1.0, 1 - ((Image *)h)->mNumRes) : 0.0; }
EXPORT double ltic_getMaxMagnification(void *h) { return h ? 1.0 : 0.0; }

EXPORT double ltic_getGeoXOrigin(void *h) { return h ? ((Image *)h)->mGeo[0] : 0.0; }
EXPORT double ltic_getGeoYOrigin(void *h) { return h ? ((Image *)h)->mGeo[1] : 0.0; }
EXPORT double ltic_getGeoXResolution(void *h) { return h ? ((Image *)h)->mGeo[2] : 0.0; }
EXPORT double ltic_getGeoYResolution(void *h) { return h ? ((Image *)h)->mGeo[3] : 0.0; }
EXPORT double ltic_getGeoXRotation(void *h) { return h ? ((Image *)h)->mGeo[4] : 0.0; }
EXPORT double ltic_getGeoYRotation(void *h) { return h ? ((Image *)h)->mGeo[5] : 0.0; }

/* Index of the sample of a component (aCompOrigin and aCount on its reduced grid, aStep apart at
   full resolution) that covers full-resolution position aPos from the image origin aOrigin,
   clamped to the component. */
static long SampleIndex(double aPos, OPJ_UINT32 aOrigin, OPJ_UINT32 aStep, double aDiv, long aCompOrigin, OPJ_UINT32 aCount)
{
	long lIndex = (long)floor((aOrigin + aPos) / (aStep * aDiv)) - aCompOrigin;
	if (lIndex < 0) lIndex = 0;
	if (lIndex >= (long)aCount) lIndex = aCount - 1;
	return lIndex;
}

/*
 * Decodes the region whose upper left is (aX, aY) and whose size is aWidth x aHeight, all in
 * pixels of the image scaled by aMag, into one buffer per band of the image's data type,
 * row by row. Pixels outside the image are 0. The nearest resolution level at or above the
 * requested scale is decoded and sampled.
 */
EXPORT uint32_t ltic_decode(void *aImageHandle, double aX, double aY, double aWidth, double aHeight, double aMag, void **aBuffers)
{
	Image *lImage = aImageHandle;
	int lW = (int)aWidth, lH = (int)aHeight;
	if (!lImage || lW <= 0 || lH <= 0 || aMag <= 0.0 || !aBuffers)
		return STATUS_FAIL;

	int lReduce = 0;
	while (lReduce + 1 < lImage->mNumRes && ldexp(1.0, -(lReduce + 1)) >= aMag)
		lReduce++;

	opj_image_t *h = lImage->mHeader;
	double lFullW = h->x1 - h->x0, lFullH = h->y1 - h->y0;
	double lX0 = fmax(0.0, floor(aX / aMag)), lY0 = fmax(0.0, floor(aY / aMag));
	double lX1 = fmin(lFullW, ceil((aX + lW) / aMag)), lY1 = fmin(lFullH, ceil((aY + lH) / aMag));
	int lType = ltic_getDataType(lImage);
	int lSize = lType <= DT_SINT8 ? 1 : lType <= DT_SINT16 ? 2 : 4;
	for (OPJ_UINT32 b = 0; b < h->numcomps; b++)
		memset(aBuffers[b], 0, (size_t)lW * lH * lSize);
	if (lX0 >= lX1 || lY0 >= lY1)
		return STATUS_OK;

	opj_codec_t *lCodec;
	opj_stream_t *lStream;
	opj_image_t *lOut;
	uint32_t lStatus = STATUS_FAIL;
	if (ReadHeader(lImage, &lCodec, &lStream, &lOut) &&
	    opj_set_decoded_resolution_factor(lCodec, lReduce) &&
	    opj_set_decode_area(lCodec, lOut, h->x0 + (OPJ_INT32)lX0, h->y0 + (OPJ_INT32)lY0, h->x0 + (OPJ_INT32)lX1, h->y0 + (OPJ_INT32)lY1) &&
	    opj_decode(lCodec, lStream, lOut) && opj_end_decompress(lCodec, lStream))
	{
		for (OPJ_UINT32 b = 0; b < lOut->numcomps && b < h->numcomps; b++)
		{
			opj_image_comp_t *c = &lOut->comps[b];
			double lDiv = ldexp(1.0, lReduce);
			/* x0/y0 stay on the full resolution component grid; w/h are reduced. */
			long lOx = (long)ceil(c->x0 / lDiv), lOy = (long)ceil(c->y0 / lDiv);
			for (int r = 0; r < lH; r++)
			{
				double lFy = (aY + r + 0.5) / aMag;
				if (lFy < lY0 || lFy >= lY1)
					continue;
				long lCy = SampleIndex(lFy, h->y0, c->dy, lDiv, lOy, c->h);
				for (int col = 0; col < lW; col++)
				{
					double lFx = (aX + col + 0.5) / aMag;
					if (lFx < lX0 || lFx >= lX1)
						continue;
					long lCx = SampleIndex(lFx, h->x0, c->dx, lDiv, lOx, c->w);
					OPJ_INT32 v = c->data[lCy * c->w + lCx];
					size_t i = (size_t)r * lW + col;
					if (lSize == 1) ((uint8_t *)aBuffers[b])[i] = (uint8_t)v;
					else if (lSize == 2) ((uint16_t *)aBuffers[b])[i] = (uint16_t)v;
					else ((uint32_t *)aBuffers[b])[i] = (uint32_t)v;
				}
			}
		}
		lStatus = STATUS_OK;
	}
	CloseCodec(lCodec, lStream, lOut);
	return lStatus;
}

EXPORT uint32_t ltic_getNumMetadataRecords(void *aImageHandle) { return 0; }

EXPORT uint32_t ltic_getMetadataRecord(void *aImageHandle, uint32_t aRecordNum, const char **aTag, uint32_t *aDataType,
                                       uint32_t *aNumDims, const uint32_t **aDims, const void **aData)
{
	return STATUS_FAIL;
}
