/*
 * Works out where the app keeps its files, builds file names, lists folders and files for
 * browsing, and wraps common file operations. GetAppDataDirectory and GetTempDirectory are the
 * roots that most other path getters build on, and those getters create the folder before
 * returning it. Most methods catch every exception, pass it to exc.ReportException, and return "",
 * false or 0 in its place, so callers must check those values rather than wait for an exception.
 * On Android, GetDirectoryInfoList, GetFileInfoList, GetFriendlyPath and GetFriendlyDirectory
 * treat the fixed StoragePath root as a virtual folder that holds only the internal and external
 * storage roots. ExtractAssetFiles relies on the asset folder getters having created each target
 * folder before it copies the packaged assets into them.
 */
using System ;
using System.Collections.Generic ;
using System.Text ;
using System.IO ;
using Android.Content;
using WelvaZo.Droid;

namespace WelvaZo.Core
{
	public static class FileSysUtils
	{
		/// <summary>
		/// Besides its path-length meaning, this constant is used in this class only as the number
		/// of bytes ExtractAssetFile copies per read.
		/// </summary>
		public const int MaxPathLen = 1024 ;

		#region Paths ....................................................................
		/// <summary>
		/// Path.GetTempPath already ends in a directory separator, so "WelvaZo" is appended without
		/// adding one. Directory.CreateDirectory does nothing if the folder already exists, so
		/// repeated calls are cheap and return the same path.
		/// </summary>
		public static string GetTempDirectory( )
		{
			try
			{
				string lDir = Path.GetTempPath( ) + "WelvaZo" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// Builds on GetTempDirectory. If that call failed and returned "", the result is a
		/// separator plus "Export", a path at the filesystem root.
		/// </summary>
		public static string GetTempExportDirectory( )
		{
			try
			{
				string lDir = GetTempDirectory( ) + GetDirectorySeparator( ) + "Export" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// Unlike the other getters, this one does not create the folder. It is the base for the
		/// cache, asset, configuration and license paths below. Builds other than Android and iOS
		/// trip the assert and get "".
		/// </summary>
		public static string GetAppDataDirectory( )
		{
            string lDir = "" ;

			try
			{
                if ( Map.IsBuildAndroid( ) )
                {
                    lDir = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) ;
                }
                else if ( Map.IsBuildIOS( ) )
                {
                    // On iOS the app's Library folder sits next to its Documents folder, so the
                    // path is taken as everything before the last "Documents". For example,
                    // ".../App/Documents" becomes ".../App/Library".
                    string lPath = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ) ;
                    // If "Documents" is not found, lIdx is -1 and Substring throws. The catch
                    // below reports it, and the method returns "".
                    int lIdx = lPath.LastIndexOf( "Documents" ) ;
                    lDir = lPath.Substring( 0, lIdx ) + "Library" ;
                }
                else
                {
                    exc.Assert( false ) ;
                }
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return lDir ;
		}

		/// <summary>
		/// Unlike the getters around it, this one has no try/catch, so any exception goes to the
		/// caller. It can also write to Map.Configuration as a side effect.
		/// </summary>
		public static string GetMapDirectory( )
		{
			string lDir = "" ;

            lDir = Map.Configuration.AndroidMapDirectory ;

            // Verify that the map directory is still valid with scoped storage
            if ( MainActivity.Instance.IsScopedStorage( ) && ( lDir != MainActivity.Instance.GetInternalAppSpecificDir( ) ) && ( lDir != MainActivity.Instance.GetExternalAppSpecificDir( ) ) )
            {
                // Clearing the stored folder sends the code into the fallback below. Under scoped
                // storage, any folder other than the two app-specific ones is replaced.
                lDir = "" ;
            }

            // This also covers a folder that was never set in the configuration.
            if ( string.IsNullOrEmpty( lDir ) )
            {
                // The fallback is stored back into the configuration, so later calls return it
                // without taking this branch again.
                Map.Configuration.AndroidMapDirectory = MainActivity.Instance.GetInternalAppSpecificDir( ) ;
                lDir = Map.Configuration.AndroidMapDirectory ;
            }
			return lDir ;
		}

		/// <summary>
		/// This folder is shared by CleanOnlineDataCache and DeleteOnlineDataCache. Because this
		/// getter creates it, the existence check in DeleteFilesByAge passes whenever a path comes
		/// back.
		/// </summary>
		public static string GetOnlineDataCacheDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "OnlineDataCache" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// A sibling of the cache folder under app data, but neither cache method below ever
		/// deletes it.
		/// </summary>
		public static string GetSavedOnlineDataDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "SavedOnlineData" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// Asset folders sit under AppData/Assets, and each getter creates its own.
		/// ExtractAssetFiles calls them before copying so the destination exists.
		/// </summary>
		public static string GetAudioAssetDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "Assets" + GetDirectorySeparator( ) + "Audio" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// Created here so it already exists when GetDocumentImagesAssetDirectory nests Images
		/// inside it.
		/// </summary>
		public static string GetDocumentAssetDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "Assets" + GetDirectorySeparator( ) + "Documents" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// Directory.CreateDirectory creates every missing level, so Assets and Documents are made
		/// too if they are missing.
		/// </summary>
		public static string GetDocumentImagesAssetDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "Assets" + GetDirectorySeparator( ) + "Documents" + GetDirectorySeparator( ) + "Images" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// GetStartupFilename builds on this folder, so reading the startup file name also creates
		/// it.
		/// </summary>
		public static string GetGmmpAssetDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "Assets" + GetDirectorySeparator( ) + "GMMP" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		public static string GetImageAssetDirectory( )
		{
			try
			{
				string lDir = GetAppDataDirectory( ) + GetDirectorySeparator( ) + "Assets" + GetDirectorySeparator( ) + "Images" ;
                Directory.CreateDirectory( lDir ) ;
				return lDir ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

        /// <summary>
        /// Forwards to MainActivity so that code holding only FileSysUtils can check the same
        /// condition GetMapDirectory uses.
        /// </summary>
        public static bool IsScopedStorage( )
        {
            return MainActivity.Instance.IsScopedStorage( ) ;
        }
        #endregion Paths ....................................................................

        #region Directory Details ............................................................
        /// <summary>
        /// One row of a folder listing. mFriendlyName and mFriendlyPath are for display, and mPath
        /// is the real path used for further calls.
        /// </summary>
        public class GmmDirectoryInfo
        {
            public string mFriendlyName ;
            public string mFriendlyPath ;
            public string mPath ;
            public bool mIsReadOnly ;
            public GmmDirectoryInfo ( string aFriendlyName, string aFriendlyPath, string aPath ,bool aIsReadOnly )
            {
                mFriendlyName = aFriendlyName ;
                mFriendlyPath = aFriendlyPath ;
                mPath = aPath ;
                mIsReadOnly = aIsReadOnly ;
            }
        }

        /// <summary>
        /// The capacity constructor only presizes the list. GetDirectoryInfoList uses the default
        /// one.
        /// </summary>
        public class GmmDirectoryInfoList : ListEx<GmmDirectoryInfo>
        {
            public GmmDirectoryInfoList( ) : base( ) { }
            public GmmDirectoryInfoList ( int aCapacity ) : base ( aCapacity ) { }
        }

        /// <summary>
        /// On Android, the exact StoragePath string yields up to two made-up rows for the storage
        /// roots instead of a real listing. Any other path lists its subfolders, sorted with the
        /// default string comparer. If an exception stops the loop, the rows gathered so far are
        /// still returned. Other builds assert and get an empty list.
        /// </summary>
        public static GmmDirectoryInfoList GetDirectoryInfoList ( string aPath )
        {
            GmmDirectoryInfoList lInfoList = new GmmDirectoryInfoList( ) ;

            if ( Map.IsBuildAndroid( ) )
            {
                if ( aPath == StoragePath )
                {
                    // Add Internal Storage Directory
                    string lInternalDir = InternalStoragePath ;
                    if ( !string.IsNullOrEmpty( lInternalDir ) )
                    {
                        // Both root rows are marked read-only whatever the folder's real
                        // attributes are. A root whose path is empty gets no row.
                        GmmDirectoryInfo lInfo = new GmmDirectoryInfo( FriendlyInternalStorageDirectory, GetFriendlyPath( lInternalDir ), lInternalDir, true ) ;
                        lInfoList.Add( lInfo ) ;
                    }

                    // Add External Storage Directory
                    string lExternalDir = ExternalStoragePath ;
                    if ( !string.IsNullOrEmpty( lExternalDir ) )
                    {
                        GmmDirectoryInfo lInfo = new GmmDirectoryInfo( FriendlyExternalStorageDirectory, GetFriendlyPath( lExternalDir ), lExternalDir, true ) ;
                        lInfoList.Add( lInfo ) ;
                    }
                }
                else
                {
                    try
                    {
                        // The names are copied into a list first so they can be sorted before the
                        // rows are built.
                        List<string> lFileList = new List<string>( Directory.EnumerateDirectories( aPath ) ) ;
                        lFileList.Sort( ) ;

                        foreach ( string lFilename in lFileList )
                        {
                            // For a path that already exists, CreateDirectory changes nothing and
                            // only supplies a DirectoryInfo carrying FullName and Attributes.
                            DirectoryInfo lInfo = Directory.CreateDirectory( lFilename ) ;

                            // For an ordinary subfolder this is the last path segment. The storage
                            // roots get their localized names instead.
                            string lFriendlyName = GetFriendlyDirectory( lInfo.FullName ) ;
                            string lFriendlyPath = GetFriendlyPath(lInfo.FullName) ;
                            string lPath = lInfo.FullName ;
                            // This tests the ReadOnly flag alone; a read-only directory also
                            // has the Directory attribute, so the other flags are masked out.
                            bool lIsReadOnly = ( lInfo.Attributes & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly ;
                            GmmDirectoryInfo lDirInfo = new GmmDirectoryInfo( lFriendlyName, lFriendlyPath, lPath, lIsReadOnly ) ;
                            lInfoList.Add( lDirInfo ) ;
                        }
                    }
                    catch ( Exception lExc )
                    {
                        exc.ReportException( lExc ) ;
                    }
                }
            }
            else
            {
                exc.Assert( false ) ;
            }

            return lInfoList ;
        }

        /// <summary>
        /// Callers compare this value by exact string equality, so "/storage/" with a trailing
        /// slash is not treated as the storage root.
        /// </summary>
        public static string StoragePath
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    return "/storage" ;
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }
        /// <summary>
        /// May be empty. GetDirectoryInfoList and GetFriendlyPath check for that before using it.
        /// </summary>
        public static string InternalStoragePath
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    return Map.Instance.GetAndroidInternalStoragePath( ) ;
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }

        public static string ExternalStoragePath
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    return Map.Instance.GetAndroidExternalStoragePath( ) ;
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }

        /// <summary>
        /// Returns the last path segment, for example "/storage/ABCD-1234" gives "ABCD-1234". A
        /// trailing slash gives "", and a path without a slash comes back whole.
        /// </summary>
        public static string InternalStorageDirectory
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    string lStoragePath = InternalStoragePath ;
                    int lIdx = lStoragePath.LastIndexOf ( "/" ) ;
                    if ( -1 != lIdx )
                    {
                        return lStoragePath.Substring( lIdx + 1 ) ;
                    }
                    else
                    {
                        return lStoragePath ;
                    }
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }

        /// <summary>
        /// FriendlyExternalStorageDirectory inserts this segment as argument {0} of its localized
        /// format.
        /// </summary>
        public static string ExternalStorageDirectory
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    string lStoragePath = ExternalStoragePath ;
                    int lIdx = lStoragePath.LastIndexOf( "/" ) ;
                    if ( -1 != lIdx )
                    {
                        return lStoragePath.Substring( lIdx + 1 ) ;
                    }
                    else
                    {
                        return lStoragePath ;
                    }
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }

        /// <summary>
        /// Used alone for the virtual root, and as the first segment of friendly paths under either
        /// storage root.
        /// </summary>
        public static string FriendlyStorageDirectory
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    return Localization.GetString( "core_storage" ) ;
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }
        public static string FriendlyInternalStorageDirectory
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    return Localization.GetString( "core_internal_storage" ) ;
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }

        /// <summary>
        /// The localized format string receives the last segment of ExternalStoragePath, so two
        /// cards show different labels.
        /// </summary>
        public static string FriendlyExternalStorageDirectory
        {
            get
            {
                if ( Map.IsBuildAndroid( ) )
                {
                    return string.Format( Localization.GetString( "core_fmt_external_storage" ), ExternalStorageDirectory ) ;
                }
                else
                {
                    exc.Assert( false ) ;
                }

                return "" ;
            }
        }

        /// <summary>
        /// Turns a real path into a display path. The exact root becomes its localized name. A path
        /// starting with the internal root, checked before the external one, has that root replaced
        /// by "&lt;storage name&gt;/&lt;internal name&gt;". For example, "&lt;internal
        /// root&gt;/Maps" becomes "&lt;storage&gt;/&lt;internal&gt;/Maps". Null or empty input
        /// comes back unchanged on Android.
        /// </summary>
        public static string GetFriendlyPath ( string aPath )
        {
            if ( Map.IsBuildAndroid( ) )
            {
                if ( !string.IsNullOrEmpty ( aPath ) )
                {
                    string lInternalStoragePath = InternalStoragePath ;
                    string lExternalStoragePath = ExternalStoragePath ;
                    if ( aPath == StoragePath )
                    {
                        aPath = FriendlyStorageDirectory ;
                    }
                    else if ( !string.IsNullOrEmpty( lInternalStoragePath ) && ( aPath.IndexOf( lInternalStoragePath ) == 0 ) )
                    {
                        // Replace the internal storage path with the friendly representation
                        string lFriendlyPath = FriendlyStorageDirectory + GetDirectorySeparator( ) + FriendlyInternalStorageDirectory ;
                        aPath = aPath.Replace( lInternalStoragePath, lFriendlyPath ) ;
                    }
                    else if ( !string.IsNullOrEmpty(lExternalStoragePath) && ( aPath.IndexOf ( lExternalStoragePath ) == 0 ) )
                    {
                        // Replace the external storage path with the friendly representation
                        string lFriendlyPath = FriendlyStorageDirectory + GetDirectorySeparator( ) + FriendlyExternalStorageDirectory ;
                        aPath = aPath.Replace( lExternalStoragePath, lFriendlyPath ) ;
                    }
                }

                return aPath ;
            }
            else
            {
                exc.Assert( false ) ;
            }

            return "" ;
        }
        /// <summary>
        /// Gives only the display name of the folder itself. It uses exact matches for the three
        /// roots, and otherwise the text after the last '/', for example "/storage/X/Maps" gives
        /// "Maps". A path with no '/' comes back unchanged.
        /// </summary>
        public static string GetFriendlyDirectory ( string aPath )
        {
            if ( Map.IsBuildAndroid( ) )
            {
                if ( !string.IsNullOrEmpty( aPath ) )
                {
                    if ( aPath == StoragePath )
                    {
                        return FriendlyStorageDirectory ;
                    }
                    else if ( aPath == InternalStoragePath )
                    {
                        return FriendlyInternalStorageDirectory ;
                    }
                    else if ( aPath == ExternalStoragePath )
                    {
                        return FriendlyExternalStorageDirectory ;
                    }
                    else
                    {
                        int lIdx = aPath.LastIndexOf ( "/" ) ;
                        if ( -1 != lIdx )
                        {
                            return aPath.Substring( lIdx + 1 ) ;
                        }
                    }
                }

                return aPath ;
            }
            else
            {
                exc.Assert( false ) ;
            }

            return "" ;
        }

        #endregion Directory Details ............................................................

        #region Export Filenames  ............................................................
        /// <summary>
        /// ExtractAssetFiles splits this path back into folder and name, so the startup file is
        /// extracted to exactly where this method later points.
        /// </summary>
        public static string GetStartupFilename( )
		{
			return Path.Combine( GetGmmpAssetDirectory( ),"GettingStarted.gmmp" ) ;
		}

		/// <summary>
		/// Only joins strings, so the app data folder is not created. A failed GetAppDataDirectory
		/// gives a path rooted at the separator.
		/// </summary>
		public static string GetConfigurationFilename( )
		{
			return GetAppDataDirectory( ) + GetDirectorySeparator( ) + "WelvaZo.cfg" ;
		}

		/// <summary>
		/// Same pattern as GetConfigurationFilename: the file sits directly in the app data root.
		/// </summary>
		public static string GetProModuleLicenseFilename( )
		{
			return GetAppDataDirectory( ) + GetDirectorySeparator( ) + "ProModule.lic" ;
		}
		/// <summary>
		/// Another file in the app data root, built with the same pattern.
		/// </summary>
		public static string GetCustomOnlineDataSourceFilename( )
		{
			return GetAppDataDirectory( ) + GetDirectorySeparator( ) + "CustomOnlineSources.xml" ;
		}

        /// <summary>
        /// Sits beside CustomOnlineSources.xml. It does not go inside the SavedOnlineData folder
        /// returned by GetSavedOnlineDataDirectory.
        /// </summary>
        public static string GetSavedOnlineDataSourceFilename ( )
        {
            return GetAppDataDirectory( ) + GetDirectorySeparator( ) + "SavedOnlineSources.xml" ;
        }

        /// <summary>
        /// The local time is formatted as a four-digit year, then month, day, hour and minute as
        /// two digits each, all separated by underscores. Nothing checks whether the file exists,
        /// so two calls in the same minute return the same name.
        /// </summary>
        public static string GetDiagnosticsFileName ( string aDirectory )
		{
			return string.Format( "{0}{1}GmmDiagnostics_{2:0000}_{3:00}_{4:00}_{5:00}_{6:00}.zip", aDirectory, GetDirectorySeparator( ),
				DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute ) ;
		}

		/// <summary>
		/// Same timestamp pattern as GetDiagnosticsFileName, with a different prefix.
		/// </summary>
		public static string GetNmeaLogFileName(string aDirectory)
		{
			return string.Format("{0}{1}GmmNmeaLog_{2:0000}_{3:00}_{4:00}_{5:00}_{6:00}.zip", aDirectory, FileSysUtils.GetDirectorySeparator(),
				DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute);
		}

		/// <summary>
		/// Same timestamp pattern again, but the extension is .txt instead of .zip.
		/// </summary>
		public static string GetVolumeCalcFileName ( string aDirectory )
		{
			return string.Format( "{0}{1}GmmVolumeCalc_{2:0000}_{3:00}_{4:00}_{5:00}_{6:00}.txt", aDirectory, GetDirectorySeparator( ),
				DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute ) ;
		}
        #endregion Export Filenames ............................................................

        #region File Details ............................................................
        /// <summary>
        /// One row of a file listing. mName is the bare file name without its folder, and mLength
        /// is the size in bytes.
        /// </summary>
        public class GmmFileInfo
        {
            public string mName ;
            public ulong mLength ;
            public bool mIsReadOnly ;
            public GmmFileInfo ( string aName, ulong aLength, bool aIsReadOnly )
            {
                mName = aName;
                mLength = aLength;
                mIsReadOnly = aIsReadOnly;
            }
        }

        public class GmmFileInfoList : ListEx<GmmFileInfo>
        {
            public GmmFileInfoList( ) : base( ) { }
            public GmmFileInfoList ( int aCapacity ) : base ( aCapacity ) { }
        }

        /// <summary>
        /// On Android, the virtual storage root holds no files, so an empty list comes back at
        /// once. Otherwise the files are sorted, and only those whose format FormatUtils reports as
        /// importable are kept. An exception part-way returns the rows gathered so far.
        /// </summary>
        public static GmmFileInfoList GetFileInfoList ( string aPath )
        {
            GmmFileInfoList lInfoList = new GmmFileInfoList( ) ;

            if( Map.IsBuildAndroid( ) && ( aPath == StoragePath ) )
            {
                return lInfoList ;
            }

            try
            {
                List<string> lFileList = new List<string>( Directory.EnumerateFiles( aPath ) ) ;
                lFileList.Sort( ) ;

                foreach ( string lFilename in lFileList )
                {
                    if ( FormatUtils.SupportsImport( FormatUtils.GetFormat( lFilename ) ) )
                    {
                        FileInfo lInfo = new FileInfo( lFilename ) ;
                        GmmFileInfo lFileInfo = new GmmFileInfo( lInfo.Name, (ulong)lInfo.Length, lInfo.IsReadOnly ) ;
                        lInfoList.Add( lFileInfo ) ;
                    }
                }
            }
            catch ( Exception lExc )
            {
                exc.ReportException( lExc ) ;
            }

            return lInfoList ;
        }
        #endregion File Details ............................................................

        #region Filename Handling ............................................................
        /// <summary>
        /// aExt is given without the dot. If GMMTemp.tmp and GMMTemp1.tmp exist, the file created
        /// is GMMTemp2.tmp. The empty file is created and its handle closed right away, so the name
        /// is taken before the full path is returned. Failure returns "".
        /// </summary>
        public static string CreateTempFile ( string aExt = "tmp" )
		{
			try
			{
				string lTemp = GetTempDirectory( ) ;

				string lFilename = "GMMTemp" + "." + aExt ;
				lFilename = lTemp + GetDirectorySeparator( ) + MakeFilenameUnique( lTemp, lFilename ) ;

				using ( System.IO.File.Create( lFilename ) ) { }

				return lFilename ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// GetTempDirectory creates the folder first, so the recursive delete always has a target
		/// when the path is valid. The next temp call recreates it, and any path CreateTempFile
		/// returned earlier no longer exists.
		/// </summary>
		public static void DeleteTempFiles( )
		{
			try
			{
				Directory.Delete( GetTempDirectory( ), true ) ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}
		}

		/// <summary>
		/// DeleteFilesByAge lets enumeration errors through, so this catch is what keeps cleanup
		/// failures from reaching the caller.
		/// </summary>
		public static void CleanOnlineDataCache( )
		{
			try
			{
				DeleteFilesByAge( GetOnlineDataCacheDirectory( ), 14 ) ; //delete files created more than 14 days ago
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}
		}

		/// <summary>
		/// Removes the whole cache folder, including its subfolders. The next
		/// GetOnlineDataCacheDirectory call creates it again.
		/// </summary>
		public static void DeleteOnlineDataCache( )
		{
			try
			{
				Directory.Delete( GetOnlineDataCacheDirectory( ), true ) ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}
		}

		/// <summary>
		/// Returns only the chosen file name, not the full path. Any folder part of aFilename is
		/// dropped. A counter goes between the base name and the extension, for example "a.txt",
		/// then "a1.txt", then "a2.txt". Only files are checked, so a folder with the same name
		/// does not count as taken.
		/// </summary>
		public static string MakeFilenameUnique ( string aDirectory, string aFilename )
		{
			string lBaseName = GetFileName( aFilename, false ) ;
			string lExt = GetFileExtension( aFilename ) ;

			char lSep = GetDirectorySeparator( ) ;
			
			string lModFilename = lBaseName + lExt ;
			string lFullFilename = aDirectory + lSep + lModFilename ;

			uint lCtr = 0 ;
			while ( File.Exists( lFullFilename ) )
			{
				lCtr++ ;
				lModFilename = lBaseName + lCtr.ToString( ) + lExt ;
				lFullFilename = aDirectory + lSep + lModFilename ;
			}

			return lModFilename ;
		}

		/// <summary>
		/// Replaces each colon, slash, backslash, *, ?, &lt;, &gt;, |, newline and carriage return
		/// with aReplaceWithStr, for example "a/b:c" becomes "a-b-c". The replacement may be longer
		/// than one character. A null aFilename throws, since nothing is caught here.
		/// </summary>
		public static string MakeValidFilename ( string aFilename, string aReplaceWithStr = "-" )
		{
			aFilename = aFilename.Replace ( ":", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "\\", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "/", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "*", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "?", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "<", aReplaceWithStr ) ;
			aFilename = aFilename.Replace ( ">", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "|", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "\n", aReplaceWithStr ) ;
			aFilename = aFilename.Replace( "\r", aReplaceWithStr ) ;

			return aFilename ;
		}

		/// <summary>
		/// Returns true only when the file existed and was deleted. A missing file and a failed
		/// delete both give false, and only the failure is reported.
		/// </summary>
		public static bool DeleteFile ( string aFilename )
		{
			try
			{
				if ( File.Exists( aFilename ) )
				{
					File.Delete( aFilename ) ;
					return true ;
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return false ;
		}

		/// <summary>
		/// Age is measured from creation time. TimeSpan.Days truncates, so with 14 a file 14 days
		/// and 23 hours old is kept, and one 15 days old is deleted. Subfolders are handled
		/// recursively, and any that end up empty, or were already empty, are removed. aDirectory
		/// itself is never removed. Enumeration errors are not caught here.
		/// </summary>
		public static void DeleteFilesByAge ( string aDirectory, int aMaxAgeDays )
		{
			if ( !DirectoryExists( aDirectory ) )
			{
				return ;
			}

			// The names are copied into a list before any file is deleted, so deletions do not
			// disturb the enumeration.
			List<string> lFileList = new List<string>( Directory.EnumerateFiles( aDirectory ) ) ;
			foreach ( string lFile in lFileList )
			{
				DateTime lDate = System.IO.File.GetCreationTime( lFile ) ;
				if ( ( DateTime.Now - lDate ).Days > aMaxAgeDays )
				{
					DeleteFile( lFile ) ;
				}
			}

			List<string> lDirList = new List<string>( Directory.EnumerateDirectories( aDirectory ) ) ;
			foreach ( string lDir in lDirList )
			{
				DeleteFilesByAge( lDir, aMaxAgeDays ) ;
				if ( IsDirectoryEmpty( lDir ) )
				{
					DeleteDirectory( lDir ) ;
				}
			}
		}

		public static bool FileExists ( string aFilename )
		{
			return File.Exists( aFilename ) ;
		}
		/// <summary>
		/// An existing file is judged only by its read-only attribute. For a path that does not
		/// exist, success of BufferedFile.Open counts as writable, and the path is then deleted if
		/// present, so the check should leave no file behind.
		/// </summary>
		public static bool IsFileWriteable ( string aFilename )
		{
			bool lCanWrite = false ;
			if ( FileExists( aFilename ) )
			{
				lCanWrite = ! ( new FileInfo( aFilename ).IsReadOnly ) ;
			}
			else
			{
				BufferedFile lFile = new BufferedFile( ) ;
				if ( lFile.Open( aFilename ) )
				{
					lCanWrite = true ;
					lFile.Close( ) ;

					DeleteFile( aFilename ) ;
				}
			}

			return lCanWrite ;
		}

		/// <summary>
		/// The destination is overwritten if it exists. Failure is only reported, never returned,
		/// so callers cannot tell whether the copy happened.
		/// </summary>
		public static void CopyFile ( string aSrcFilename, string aDstFilename )
		{
			try
			{
				File.Copy( aSrcFilename, aDstFilename, true ) ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}
		}

		/// <summary>
		/// The two-argument File.Move does not overwrite an existing destination, so that case
		/// throws and returns false.
		/// </summary>
		public static bool MoveFile ( string aSrcFilename, string aDstFilename )
		{
			try
			{
				File.Move( aSrcFilename, aDstFilename ) ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
				return false ;
			}

            return true ;
		}

		/// <summary>
		/// A missing file makes Length throw, which is reported here, so 0 means either an empty
		/// file or a failure.
		/// </summary>
		public static ulong GetFileSize( string aFilename )
		{
			try
			{
				FileInfo lInfo = new FileInfo( aFilename ) ;
				if ( ( null != lInfo ) && ( lInfo.Length >= 0 ) )
				{
					return ( ulong ) lInfo.Length ;
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return 0 ;
		}

		#region File Name Manipulation
		/// <summary>
		/// MakeFilenameUnique uses the form without the extension and pairs it with
		/// GetFileExtension to rebuild names.
		/// </summary>
		public static string GetFileName ( string aFilename, bool aIncludeExt = true )
		{
			try
			{
				if ( aIncludeExt )
				{
					return Path.GetFileName( aFilename ) ;
				}
				else
				{
					return Path.GetFileNameWithoutExtension( aFilename ) ;
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}


		/// <summary>
		/// For example, "x/y\\map.gpx" is first cut to "map.gpx" at the last backslash, and
		/// GetFileName then handles the platform separator.
		/// </summary>
		public static string GetFileNameEx ( string aFilename, bool aIncludeExt = true )
		{
			try
			{
				// Kludge until we can get the doc provider to return filenames
				// that don't have the resolver directory attached
				int lIdx = aFilename.LastIndexOf ( '\\' ) ;
				if ( lIdx > -1 )
				{
					aFilename = aFilename.Substring ( lIdx + 1 ) ;
				}
				return GetFileName ( aFilename , aIncludeExt ) ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException ( lExc ) ;
			}

			return "" ;
		}


		/// <summary>
		/// The result includes the leading dot, or is "" when there is none. MakeFilenameUnique
		/// relies on the dot being there.
		/// </summary>
		public static string GetFileExtension ( string aFilename )
		{
			try
			{
				return Path.GetExtension( aFilename ) ;
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

		/// <summary>
		/// Returns the part before the last separator, without a trailing separator, for example
		/// "/a/b/c.txt" gives "/a/b". A bare name gives "", and so does "/c.txt", because the
		/// separator is at index 0.
		/// </summary>
		public static string GetFilePath ( string aFilename )
		{
			try
			{
				int lIdx = aFilename.LastIndexOf( GetDirectorySeparator( ) ) ;
				if ( -1 != lIdx )
				{
					return aFilename.Substring ( 0, lIdx ) ;
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return "" ;
		}

        /// <summary>
        /// Java's File.setReadable(readable, ownerOnly) is called twice. First, read permission is
        /// removed for everyone, then it is granted back to the owner only. The result is that of
        /// the second call, and it is false when the file does not exist.
        /// </summary>
        public static bool SetFileOwnerReadable ( string aFilename )
        {
            bool lSuccess = false ;
            try
            {
                Java.IO.File lFile = new Java.IO.File ( aFilename ) ;
                if ( lFile.Exists( ) )
                {
                    lFile.SetReadable ( false, false ) ;
                    lSuccess = lFile.SetReadable ( true, true ) ;
                }
            }
            catch ( Exception lExc )
            {
                exc.ReportException( lExc ) ;
            }

            return lSuccess ;
        }
        #endregion File Name Manipulation

        #endregion Filename Handling .................................................

        #region Direcctory Services
        /// <summary>
        /// Every path in this class is joined with this character. On Android and iOS it is '/'.
        /// </summary>
        public static char GetDirectorySeparator( )
		{
			return Path.DirectorySeparatorChar ;
		}

		/// <summary>
		/// An existing folder also returns true, since Directory.CreateDirectory does nothing in
		/// that case.
		/// </summary>
		public static bool CreateDirectory ( string aPath )
		{
			try
			{
                Directory.CreateDirectory(aPath);
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
                return false ;
			}

            return true ;
		}

		/// <summary>
		/// The delete is recursive. A folder that does not exist counts as success, and false means
		/// only that the delete threw.
		/// </summary>
		public static bool DeleteDirectory ( string aPath )
		{
			try
			{
				// Make sure the directory exists otherwise ignore
				if ( DirectoryExists ( aPath ) )
				{
					Directory.Delete( aPath, true ) ;
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
				return false ;
			}
			return true ;
		}

		public static bool DirectoryExists ( string aPath )
		{
			return Directory.Exists( aPath ) ;
		}

		/// <summary>
		/// Lists every entry just to count them, and a missing folder throws to the caller.
		/// DeleteFilesByAge calls it only on folders it has just enumerated.
		/// </summary>
		public static bool IsDirectoryEmpty(string aPath)
		{
			List<string> lFiles = new List<string>( Directory.EnumerateFiles( aPath ) ) ;
			List<string> lDirs = new List<string>( Directory.EnumerateDirectories ( aPath ) ) ;

			if ( ( 0 == lFiles.Count ) && ( 0 == lDirs.Count ) )
			{
				return true ;
			}

			return false ;
		}


		/// <summary>
		/// A recursive sum of file sizes. A file whose size cannot be read adds 0 through
		/// GetFileSize, but enumeration errors reach the caller.
		/// </summary>
		public static ulong GetDirectorySize ( string aPath )
		{
			ulong lSize = 0 ;

			List<string> lFileList = new List<string>( Directory.EnumerateFiles( aPath ) ) ;
			foreach ( string lFilename in lFileList )
			{
				lSize += GetFileSize( lFilename ) ;
			}

			List<string> lDirList = new List<string>( Directory.EnumerateDirectories( aPath ) ) ;
			foreach ( string lDirectory in lDirList )
			{
				lSize += GetDirectorySize( lDirectory ) ;
			}

			return lSize ;
		}
		#endregion Directory Services

		#region Transcoding ..............................................................
		/// <summary>
		/// Copies aDataSize bytes into aDstFile. aDataOffset goes to OpenReadOnlyFile, and reads
		/// then count from 0. Returns true only after the whole loop has run, so failing to open
		/// either file gives false.
		/// </summary>
		public static bool ParseDataToFile ( string aSrcFile, long aDataOffset, long aDataSize,	string aDstFile )
		{
			bool lSuccess = false ;

			try
			{
				MemoryMappedFile lInFile = new MemoryMappedFile( ) ;

				if ( lInFile.OpenReadOnlyFile( aSrcFile, aDataOffset ) )
				{
					BufferedFile lOutFile = new BufferedFile( ) ;

					if ( lOutFile.Open( aDstFile ) )
					{
						const uint lMaxCpySize = 1024 ;

						byte[] lData = new byte[lMaxCpySize] ;

						long lInOffset = 0 ;
						long lRemSize = aDataSize ;
						while ( lRemSize > 0 )
						{
							// With aDataSize 2500, the blocks are 1024, 1024 and 452. Only the
							// last, shorter block gets a new buffer, so Write receives exactly the
							// bytes still left.
							long lCpySize = lMaxCpySize ;
							if ( lRemSize < lCpySize )
							{
								lCpySize = lRemSize ;
								lData = new byte[lCpySize] ;
							}

							lRemSize -= lCpySize ;

							// The read position advances by the count Read reports, while lRemSize
							// counts down by the size requested.
							lInOffset += lInFile.Read( lInOffset, ref lData, ( uint ) lCpySize ) ;

							lOutFile.Write( lData ) ;
						}

						lSuccess = true ;

						lOutFile.Close( ) ;
					}

					lInFile.Close( ) ;
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException( lExc ) ;
			}

			return lSuccess ;
		}
		#endregion Transcoding ..............................................................

		#region Read/Save ..............................................................
		/// <summary>
		/// Reads the whole file into memory, with the length cast to int. Success needs ReadBytes
		/// to return the full length. Unlike most of this class, failures are swallowed without
		/// being reported, and aData stays null for a missing file.
		/// </summary>
		public static bool ReadFileToBuf ( string aFilename, out byte [ ] aData )
		{
			bool lSuccess = false ;

			aData = null ;

			try
			{
				if ( FileExists( aFilename ) )
				{
					using ( BinaryReader lReader = new BinaryReader( new FileStream( aFilename, FileMode.Open, FileAccess.Read ) ) )
					{
						int lFileLen = (int) lReader.BaseStream.Length ;
						aData = lReader.ReadBytes( lFileLen ) ;

						if ( aData.Length == lFileLen )
						{
							lSuccess = true ;
						}
					}
				}
			}
			catch
			{
			}

			return lSuccess ;
		}

		/// <summary>
		/// Writes from the stream's current position to its end, so the stream must support Length
		/// and Position. Disposing the BinaryReader also closes aSt, even when Open fails.
		/// Exceptions are not caught here.
		/// </summary>
		public static bool SaveStreamToFile ( Stream aSt, string aFilename )
		{
			bool lSuccess = false ;

			using ( BinaryReader lReader = new BinaryReader( aSt ) )
			{
				BufferedFile lFile = new BufferedFile( ) ;

				if ( lFile.Open( aFilename ) )
				{
					const int MaxBlockSize = 1024 ;

					long lToWrite = aSt.Length - aSt.Position ;
					while ( lToWrite > 0 )
					{
						long lBlockSize = MaxBlockSize ;
						if ( lToWrite < lBlockSize )
						{
							lBlockSize = lToWrite ;
						}
						lToWrite -= lBlockSize ;

						// Each read asks for at most 1024 bytes, matching the countdown in
						// lToWrite.
						byte [ ] lData = lReader.ReadBytes( ( int ) lBlockSize ) ;

						lFile.Write( lData ) ;
					}

					lSuccess = true ;

					lFile.Close( ) ;
				}
			}

			return lSuccess ;
		}

		/// <summary>
		/// aFilename must include a folder. For a bare name, GetFilePath returns "",
		/// CreateDirectory fails on it, and the method returns false. The value WriteString returns
		/// is ignored, so true means only that the file was opened.
		/// </summary>
		public static bool SaveStringToFile ( string aFilename, string aStr )
		{
			if ( !CreateDirectory( GetFilePath( aFilename ) ) )
			{
				return false ;
			}

			TextFile lFile = new TextFile( ) ;

			if ( !lFile.OpenWrite( aFilename, false ) )
			{
				return false ;
			}

			lFile.WriteString( aStr ) ;

			lFile.Close( ) ;

			return true ;
		}
		#endregion Read/Save ..............................................................

		#region XML Files ..........................................................
		/// <summary>
		/// Passes straight through to FeatureTemplateXmlFileUtils, so this class has no XML
		/// handling of its own.
		/// </summary>
		public static bool LoadFeatureTemplatesFromXmlFile ( string aFilename, ref FeatureTemplateMap.TemplateList aTemplates )
		{
			return FeatureTemplateXmlFileUtils.LoadFeatureTemplatesFromXmlFile( aFilename, ref aTemplates ) ;
		}

		/// <summary>
		/// Also a direct pass-through. The list is passed by value because saving does not replace
		/// it.
		/// </summary>
		public static bool SaveFeatureTemplatesToXmlFile ( string aFilename, FeatureTemplateMap.TemplateList aTemplates )
		{
			return FeatureTemplateXmlFileUtils.SaveFeatureTemplatesToXmlFile( aFilename, aTemplates ) ;
		}
		#endregion XML Files ..........................................................

		#region Asset Files ............................................................
		/// <summary>
		/// Copies the fixed list of packaged assets into the app data asset folders, overwriting
		/// copies already there. Each file is handled on its own, so one failure is reported and
		/// the rest still run. Each destination getter is called first, which creates its folder.
		/// </summary>
		public static void ExtractAssetFiles ( )
		{
			// Audio Files
			string lAudioAssetDirectory = Path.Combine ( "Audio" ) ;
			string lAudioDirectory = GetAudioAssetDirectory ( ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep1.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep2.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep3.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep4.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep5.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep6.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep7.wav" ) ;
			ExtractAssetFile ( lAudioAssetDirectory, lAudioDirectory, "Beep8.wav" ) ;

			// Document Files
			string lDocumentAssetDirectory = Path.Combine ( "Documents" ) ;
			string lDocumentDirectory = GetDocumentAssetDirectory ( ) ;
			ExtractAssetFile ( lDocumentAssetDirectory, lDocumentDirectory, "License.txt" ) ;
			ExtractAssetFile ( lDocumentAssetDirectory, lDocumentDirectory, "QuickStart.htm" ) ;

			// Document Image Files
			string lDocImageAssetDirectory = Path.Combine ( "Documents", "Images" ) ;
			string lDocImageDirectory = GetDocumentImagesAssetDirectory ( ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "Confirm.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "CoordinateDisplay.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "CreateAreas.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "CreateLines.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "CreatePoints.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "DefaultData.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "EditFeature.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "FeatureCreateModePopup.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "GPS.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "MainMenu.png" ) ;
            ExtractAssetFile (lDocImageAssetDirectory, lDocImageDirectory, "MainMenuSmall.png");
            ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "MainMenuPopup.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "MainScreen.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "OverlayControl.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "PackageOptions.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "ToolboxDigitizer.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "ToolboxGpsAverage.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "ToolboxMeasure.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "ToolboxNone.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "ToolboxSearch.png" ) ;
			ExtractAssetFile ( lDocImageAssetDirectory, lDocImageDirectory, "Undo.png" ) ;

			// GMMP files
			string lGmmpAssetDirectory = Path.Combine ( "GMMP" ) ;
			// The GMMP destination comes from GetStartupFilename, so the extracted file lands
			// where the startup path points.
			string lFullGmmpFile = GetStartupFilename ( ) ;
			string lGmmpDirectory = GetFilePath ( lFullGmmpFile ) ;
			string lGmmpFileName = GetFileName ( lFullGmmpFile, true ) ;
			ExtractAssetFile ( lGmmpAssetDirectory, lGmmpDirectory, lGmmpFileName ) ;

			// Image Files
			string lImageAssetDirectory = Path.Combine ( "Images" ) ;
			string lImageDirectory = GetImageAssetDirectory ( ) ;
			ExtractAssetFile ( lImageAssetDirectory, lImageDirectory, "bullseye_24bit.bmp" ) ;
			ExtractAssetFile ( lImageAssetDirectory, lImageDirectory, "bullseye_24bit_large.bmp" ) ;
			ExtractAssetFile ( lImageAssetDirectory, lImageDirectory, "point_im_24bit.bmp" ) ;
			ExtractAssetFile ( lImageAssetDirectory, lImageDirectory, "point_im_24bit_large.bmp" ) ;
		}


		/// <summary>
		/// Opens the asset through the Android asset manager. FileMode.Create truncates any
		/// existing output. Copying goes in MaxPathLen-byte chunks until ReadBytes returns an empty
		/// array, which marks the end of the stream.
		/// </summary>
		private static void ExtractAssetFile ( string aInputDirectory, string aOutputDirectory, string aFilename )
		{
			string lAssetFilename = Path.Combine ( aInputDirectory, aFilename ) ;
			string lOutputFilename = Path.Combine ( aOutputDirectory, aFilename ) ;

			try
			{
				using ( BinaryReader lReader = new BinaryReader ( Android.App.Application.Context.Assets.Open ( lAssetFilename ) ) )
				{
					using ( BinaryWriter lWriter = new BinaryWriter ( new FileStream ( lOutputFilename, FileMode.Create, FileAccess.Write ) ) )
					{
						byte [ ] lData = new byte [ MaxPathLen ] ;
						lData = lReader.ReadBytes ( MaxPathLen ) ;
						while ( lData.Length != 0 )
						{
							lWriter.Write ( lData ) ;
							lData = lReader.ReadBytes ( MaxPathLen ) ;
						}
					}
				}
			}
			catch ( Exception lExc )
			{
				exc.ReportException ( lExc ) ;
			}
		}
		#endregion Asset Files .........................................................
	}
}
