// Stand-in for Android.Media.ExifInterface: reads the EXIF tags of a JPEG file (orientation, date/time and
// the GPS position), giving them as Android does: numbers as text, rationals as "num/den,num/den,...".
using System.Collections.Generic;
using System.IO;

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";

		// The tags read, by IFD: IFD0 and the GPS IFD.
		private static readonly Dictionary<int, string> sIfd0Tags = new Dictionary<int, string> { { 0x0112, TagOrientation }, { 0x0132, "DateTime" } };
		private static readonly Dictionary<int, string> sGpsTags = new Dictionary<int, string> { { 1, "GPSLatitudeRef" }, { 2, "GPSLatitude" }, { 3, "GPSLongitudeRef" }, { 4, "GPSLongitude" } };

		private readonly Dictionary<string, string> mAttributes = new Dictionary<string, string>();
		private byte[] mTiff;
		private bool mBigEndian;

		public ExifInterface(string aFilename)
		{
			byte[] lData = File.ReadAllBytes(aFilename);
			// Walk the JPEG markers up to the image data, looking for APP1 "Exif\0\0".
			for (int lPos = 2; lData.Length > 1 && lData[0] == 0xFF && lData[1] == 0xD8 && lPos + 4 <= lData.Length && lData[lPos] == 0xFF; )
			{
				int lMarker = lData[lPos + 1], lLen = (lData[lPos + 2] << 8) | lData[lPos + 3];
				if (lMarker == 0xDA || lLen < 2 || lPos + 2 + lLen > lData.Length)
				{
					break;
				}
				if (lMarker == 0xE1 && lLen > 16 && System.Text.Encoding.ASCII.GetString(lData, lPos + 4, 6) == "Exif\0\0")
				{
					mTiff = new byte[lLen - 8];
					System.Array.Copy(lData, lPos + 10, mTiff, 0, mTiff.Length);
					ReadTiff();
					break;
				}
				lPos += 2 + lLen;
			}
		}

		private void ReadTiff()
		{
			mBigEndian = mTiff[0] == 'M';
			try
			{
				int lGpsIfd = ReadIfd((int)Read(4, 4), sIfd0Tags, 0x8825);
				if (lGpsIfd > 0)
				{
					ReadIfd(lGpsIfd, sGpsTags, -1);
				}
			}
			catch (System.SystemException lException) when (lException is System.IndexOutOfRangeException || lException is System.ArgumentException)
			{
				// a cut-off or damaged EXIF block: keep the tags read so far
			}
		}

		/// <summary>
		/// Reads the wanted tags of the IFD at aOffset; returns the value of aPointerTag (0 when absent).
		/// </summary>
		private int ReadIfd(int aOffset, Dictionary<int, string> aTags, int aPointerTag)
		{
			int lPointer = 0;
			int lCount = (int)Read(aOffset, 2);
			for (int i = 0; i < lCount; i++)
			{
				int lEntry = aOffset + 2 + 12 * i;
				int lTag = (int)Read(lEntry, 2), lType = (int)Read(lEntry + 2, 2), lNum = (int)Read(lEntry + 4, 4);
				if (lTag == aPointerTag)
				{
					lPointer = (int)Read(lEntry + 8, 4);
				}
				if (!aTags.TryGetValue(lTag, out string lName))
				{
					continue;
				}
				int lSize = lType == 3 ? 2 : lType == 4 || lType == 9 ? 4 : lType == 5 || lType == 10 ? 8 : 1;
				int lValuePos = lSize * lNum <= 4 ? lEntry + 8 : (int)Read(lEntry + 8, 4);
				List<string> lValues = new List<string>();
				for (int j = 0; j < lNum && lType != 2; j++)
				{
					int lAt = lValuePos + j * lSize;
					lValues.Add(lSize == 8 ? Read(lAt, 4) + "/" + Read(lAt + 4, 4) : Read(lAt, lSize).ToString());
				}
				mAttributes[lName] = lType == 2 ? System.Text.Encoding.ASCII.GetString(mTiff, lValuePos, lNum).TrimEnd('\0') : string.Join(",", lValues);
			}
			return lPointer;
		}

		private long Read(int aPos, int aSize)
		{
			long lValue = 0;
			for (int i = 0; i < aSize; i++)
			{
				lValue |= (long)mTiff[aPos + i] << (8 * (mBigEndian ? aSize - 1 - i : i));
			}
			return lValue;
		}

		public string GetAttribute(string aTag)
		{
			return mAttributes.TryGetValue(aTag, out string lValue) ? lValue : null;
		}

		public int GetAttributeInt(string aTag, int aDefaultValue)
		{
			return int.TryParse(GetAttribute(aTag), out int lValue) ? lValue : aDefaultValue;
		}

		/// <summary>
		/// Fills aOutput with latitude [0] and longitude [1] in degrees; false when the file has no GPS position.
		/// </summary>
		public bool GetLatLong(float[] aOutput)
		{
			double? lLat = Degrees("GPSLatitude", "S"), lLon = Degrees("GPSLongitude", "W");
			if (lLat == null || lLon == null)
			{
				return false;
			}
			aOutput[0] = (float)lLat.Value;
			aOutput[1] = (float)lLon.Value;
			return true;
		}

		// "d/1,m/1,s/100" and its reference ("N"/"S", "E"/"W") as signed degrees.
		private double? Degrees(string aTag, string aNegativeRef)
		{
			string[] lParts = (GetAttribute(aTag) ?? "").Split(',');
			string lRef = GetAttribute(aTag + "Ref");
			if (lParts.Length != 3 || lRef == null)
			{
				return null;
			}
			double lDegrees = 0;
			for (int i = 0; i < 3; i++)
			{
				string[] lFraction = lParts[i].Split('/');
				if (lFraction.Length != 2 || !double.TryParse(lFraction[0], out double lNum) || !double.TryParse(lFraction[1], out double lDen) || lDen == 0)
				{
					return null;
				}
				lDegrees += lNum / lDen / System.Math.Pow(60, i);
			}
			return lRef == aNegativeRef ? -lDegrees : lDegrees;
		}
	}
}
