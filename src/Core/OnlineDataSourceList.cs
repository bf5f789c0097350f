using System;
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using System.IO;

namespace WelvaZo.Core
{
	/// <summary>
	/// Online Data Source List Class - represents a simple array/list of OnlineDataSource objects
	/// </summary>
	public class OnlineDataSourceList : ListEx<OnlineDataSource>
	{
		private bool mIsDirty;

		public OnlineDataSourceList()
		{ mIsDirty = false; }
		public OnlineDataSourceList(int aCapacity)
			: base(aCapacity)
		{ mIsDirty = false; }

		public bool IsDirty()
		{ return mIsDirty; }

		public void SetDirty(bool aDirty = true)
		{ mIsDirty = aDirty; }

		// return false on failure
		public bool LoadFromUrl(string aUrl, OnlineDataSource.SubType aSubType)
		{
			bool retval = false;

			// The temp file is deleted after the catch, so it goes away on every path out of the
			// try, including a failed download or unzip.
			string tmp_file_name = FileSysUtils.CreateTempFile("osl");

			try
			{
				// Any failure here or below is swallowed by the empty catch, so the caller only
				// sees false.
				if (WebUtils.DownloadFile(aUrl, tmp_file_name, 3000, "", "") != WebUtils.DownloadResult.Success)
					throw new Exception("Failed to download file");

				// is it zip file? if so, unzip it
				if (CompressionUtils.IsZipFile(tmp_file_name))
				{
					String unzipped = FileSysUtils.CreateTempFile("xml");

					if (!CompressionUtils.UnZipFile(tmp_file_name, unzipped))
						throw new Exception("Failed to unzip file");

					// The unzipped copy takes over the original temp name, so the later steps and
					// the final delete only need one path.
					FileSysUtils.DeleteFile(tmp_file_name);
					FileSysUtils.MoveFile(unzipped, tmp_file_name);
				}

				string xml_text = "";

				// A file that does not pass the clear-text XML check is treated as encrypted, so a
				// damaged plain file also goes down the decrypt path.
				bool has_encryption = !EncryptionUtils.IsClearTextXML(tmp_file_name);
				if (has_encryption)
				{
					xml_text = EncryptionUtils.DecryptFileToString(tmp_file_name);
				}
				else
				{
					using (StreamReader sReader = new StreamReader(tmp_file_name))
						xml_text = sReader.ReadToEnd();
				}

				int xml_idx = xml_text.IndexOf("<?xml");
				// Anything before "<?xml" is dropped. The check is > 0, so text that starts with
				// the tag, or has no tag at all, is left as it is.
				if (xml_idx > 0) // chop off anything before xml tag start
					xml_text = xml_text.Substring(xml_idx);

                // The parser appends into this list, so entries parsed before a failure stay in it
                // even when false is returned.
                OnlineDataSourceXmlParser theParser = new OnlineDataSourceXmlParser(this, aSubType);

                retval = theParser.ParseFromString(xml_text);

				
			}
			catch
			{

			}

			// delete the temp file
			System.IO.File.Delete(tmp_file_name);

			return retval;
		}

		// return false on failure
		public bool LoadFromXmlFile(string aFilename, OnlineDataSource.SubType aSubType)
		{
			try
			{
				// A missing file gives false, the same as a parse failure.
				if (FileSysUtils.FileExists(aFilename))
				{
					string xml_text = "";
					using (StreamReader sReader = new StreamReader(aFilename))
						xml_text = sReader.ReadToEnd();

					OnlineDataSourceXmlParser theParser = new OnlineDataSourceXmlParser(this, aSubType);

					return theParser.ParseFromString(xml_text);
				}
			}
			catch
			{

			}

			return false;
		}

        // return false on failure
        public bool SaveToXmlFile(string aFilename, bool aIncludeBuiltIn, bool aIncludeCustom, bool aIncludeSaved)
        {
            try
            {
                OnlineDataSourceXmlWriter theWriter = new OnlineDataSourceXmlWriter(this, aIncludeBuiltIn, aIncludeCustom, aIncludeSaved);

                return theWriter.SaveToXmlFile(aFilename);
            }
            catch
            {

            }

            return false;
        }

		public OnlineDataSource GetSourceTypeByName(string aName)
		{
			foreach (OnlineDataSource src_info in this)
			{
				// Names are matched case-insensitively, and the first match in list order wins.
				if (String.Compare(src_info.mName, aName, true) == 0)
					return src_info;
			}

			return null; // not found
		}

		public void AddCustomSource(OnlineDataSource aSource)
		{
			// make sure not from other group other than CUSTOM SOURCES
			aSource.mGroupList.Clear();
			// The source is moved into a single group whatever its groups were before, so the tree
			// files it under that group only.
			aSource.mGroupList.Add("CUSTOM SOURCES");
            aSource.mSubType = OnlineDataSource.SubType.Custom;

			Add(aSource);
			mIsDirty = true;
		}

		public void AddSavedSource(OnlineDataSource aSource)
		{
			// make sure not from other group other than SAVED SOURCES
			aSource.mGroupList.Clear();
			aSource.mGroupList.Add("SAVED SOURCES");
            aSource.mSubType = OnlineDataSource.SubType.Saved;

			// remove any with same name already in list
			for (int i = 0; i< Count; )
			{
				if (String.Compare(this[i].mName, aSource.mName, true) == 0)
					RemoveAt(i); // remove if one with same name found
				else
					++i;
			}

			Add(aSource);
			mIsDirty = true;
		}
    }

}
