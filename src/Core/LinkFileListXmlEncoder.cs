using WelvaZo.Core;

namespace WelvaZo.Core
{
	/**********************************************************************
	 * <summary>
	 * This class takes a list of files and encodes an XML formatted link file.
	 * </summary>
	 **********************************************************************/
	public static class LinkFileListXmlEncoder
	{
		public const string UpDirectory = "..";

		/// <summary>
		/// Writes the XML list of files in the map directory to aFileName. Returns false only if
		/// the file cannot be opened for writing.
		/// </summary>
		public static bool EncodeFileList(string aFileName)
		{
			string MapDirectory = FileSysUtils.GetMapDirectory();
			TextFile resultFile = new TextFile();
			if (!resultFile.OpenWrite(aFileName, false))
			{
				exc.Assert(false);
				return false;
			}

			string WriteStr = "";
			WriteStr = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
			resultFile.WriteLine(WriteStr);
			WriteStr = "<getfilelistresp>";
			resultFile.WriteLine(WriteStr);
			WriteStr = "   <filelist>";
			resultFile.WriteLine(WriteStr);

			// Since we just need to list the files all we need to output is the name.
			FileSysUtils.GmmFileInfoList fileList = FileSysUtils.GetFileInfoList(MapDirectory);
			foreach (FileSysUtils.GmmFileInfo fi in fileList)
			{
				WriteStr = "      <file>";
				resultFile.WriteLine(WriteStr);
				// The names are passed through FixupXmlString so that characters which are special
				// in XML do not break the document.
				WriteStr = string.Format("         <name>{0}</name>", ExportUtils.FixupXmlString(fi.mName, true, false));
				resultFile.WriteLine(WriteStr);
				WriteStr = string.Format("         <size>{0}</size>", fi.mLength);
				resultFile.WriteLine(WriteStr);
				WriteStr = string.Format("         <readonly>{0}</readonly>", fi.mIsReadOnly ? "true" : "false");
				resultFile.WriteLine(WriteStr);
				WriteStr = "      </file>";
				resultFile.WriteLine(WriteStr);
			}
			WriteStr = "   </filelist>";
			resultFile.WriteLine(WriteStr);
			// Android 11+ removed directory access, so we don't want to add this tag if we are using scoped storage
			if (Map.IsBuildAndroid() && !FileSysUtils.IsScopedStorage())
			{
				FileSysUtils.GmmDirectoryInfoList directoryList = FileSysUtils.GetDirectoryInfoList(MapDirectory);
				WriteStr = "   <directorylist>";
				resultFile.WriteLine(WriteStr);
				// add a ".." link to the parent directory if not at the root
				if (MapDirectory != FileSysUtils.StoragePath)
				{
					AddDirectoryInfo(resultFile, UpDirectory, false);
				}
				foreach (FileSysUtils.GmmDirectoryInfo di in directoryList)
				{
					AddDirectoryInfo(resultFile, di.mFriendlyName, di.mIsReadOnly);
				}
				WriteStr = "   </directorylist>";
				resultFile.WriteLine(WriteStr);
			}
			WriteStr = "</getfilelistresp>";
			resultFile.WriteLine(WriteStr);

			resultFile.Close();

			return true;
		}

		/// <summary>
		/// Writes one directory element containing its name and read-only flag.
		/// </summary>
		private static void AddDirectoryInfo(TextFile aFile, string aDirectoryName, bool aIsReadOnly)
		{
			string WriteStr = "";
			WriteStr = "      <directory>";
			aFile.WriteLine(WriteStr);
			WriteStr = string.Format("         <name>{0}</name>", ExportUtils.FixupXmlString(aDirectoryName, true, false));
			aFile.WriteLine(WriteStr);
			WriteStr = string.Format("         <readonly>{0}</readonly>", aIsReadOnly ? "true" : "false");
			aFile.WriteLine(WriteStr);
			WriteStr = "      </directory>";
			aFile.WriteLine(WriteStr);
		}
	}
}
