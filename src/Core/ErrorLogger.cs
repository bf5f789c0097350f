using System;

namespace WelvaZo.Core {
	/// <summary>
	/// Class used for logging errors that occur during app execution.  Errors are saved
	/// to a file called "ErrorLog.txt" located in the app data directory.
	/// </summary>
	public static class ErrorLogger {
		
    public static void  WriteLine( String aLine ) {
			
			// avoid multiple threads trying to write to the log at the sametime
			lock( mLock ) {

				// make sure line doesn't contain any new line characters
				aLine = aLine.Replace( "\r", " " );
				// Both kinds of line break are flattened so every entry stays on one line; the
				// line counter and the trim step treat each line as one entry.
				aLine = aLine.Replace( "\n", " " );

				// first open the file just so we can create it if it doesn't already
				// exist
				TextFile lTF = new TextFile();
				String   lFilename = ErrorLogger.GetErrorLogFilename();
				// Append mode keeps earlier entries. If the file can't be opened the line is
				// dropped quietly, but the trim check below still runs.
				if( lTF.OpenWrite( lFilename, true ) ) {

					// get the current time
					DateTime lTime = DateTime.Now;
					// DateTime.Now uses local time with the current culture's format, so
					// timestamps in an exported log depend on the device's settings.
					String   lTimeStr = lTime.ToString();

					// format string
					String lStr = String.Format( "{0} - {1}", lTimeStr, aLine );
									
					// write the line
					lTF.WriteLine( lStr );

					lTF.Close();

				}

				// after writing this line, check to see if our log file is too long and
				// needs to be trimmed in size
				ErrorLogger.TrimFile();

			} // end lock

    } // end WriteLine function

		/// <summary>
		/// Saves the contents of the current error log to the file at the specified
		/// path.
		/// </summary>
		/// <returns>Bool for whether file was successfully saved.</returns>
		/// <param name="aFilename">Filename of file to was error log to.</param>
		public static bool Save( String aFilename ) {

			// only one thread at a time can do this
			lock( mLock ) {

				// This turns true once the header line is written, so a failure later while
				// copying log lines still reports success.
				bool lSuccessful = false;

				// open the output file for writing
				TextFile lOutTextFile = new TextFile();
				TextFile lInTextFile = new TextFile();
				try {

					// create the new file, overwriting it if it already exists
					if( lOutTextFile.OpenWrite( aFilename, /* aAppendMode= */ false ) ) {

						// first write a line for the system information
						String lFirstLine = String.Format(
							"OS: {0} ({1}), Device: {2}, GMM Version: {3}, Language: {4}, Dark Mode: {5}",
							Map.GetAppOS(), Map.GetDeviceOSVersion(), Map.GetDeviceModel(), Map.GetAppVersion( /* aIncludePlatform: */ true ),
							Localization.GetLanguage(), Map.Instance.IsDarkMode() );
						lOutTextFile.WriteLine( lFirstLine );
						lSuccessful = true;

						// next write a line for the pro module license status
						ProModule.LicenseInfo lLicenseInfo = new ProModule.LicenseInfo();
						// The licence line is added only when the licence info can be read;
						// otherwise the export holds just the system line and the log lines.
						if( ProModule.GetLicenseInfo( ref lLicenseInfo ) ) {
							String lLicenseInfoLine = String.Format(
								"Pro Module - Type: {0}, Status: {1}, Expiration: {2}, User ID: {3}, User Name: {4}, Device ID: {5}, Registration: {6}",
							  lLicenseInfo.mType, lLicenseInfo.mStatus, lLicenseInfo.mExpirationUTC, lLicenseInfo.mUserID, lLicenseInfo.mUserName, lLicenseInfo.mDeviceID,
								lLicenseInfo.mRegistrationCode );
							lOutTextFile.WriteLine( lLicenseInfoLine );
						}

						// now read currently saved lines in file
						String lInFilename = ErrorLogger.GetErrorLogFilename();
						if( lInTextFile.OpenRead( lInFilename ) ) {
							String lLine = lInTextFile.ReadLine();
							// Copying stops at the first empty line, which matches how GetNumLines
							// counts. WriteLine never writes blank lines because it flattens line
							// breaks, so a full log is copied.
							while( !String.IsNullOrEmpty( lLine ) ) {

								// write line to new file
								lOutTextFile.WriteLine( lLine );

								// get next line
								lLine = lInTextFile.ReadLine();
							}
						}
					}
				}
				catch {
					// ignore any bad file errors
				}
				
				// close all open files
				if( lOutTextFile.IsOpen() ) {
					// Files are closed outside the try block so they still get closed when the
					// catch swallows an exception.
					lOutTextFile.Close();
				}
				if( lInTextFile.IsOpen() ) {
					lInTextFile.Close();
				}

				return lSuccessful;

			} // end lock
		}
		
		/// <summary>
		/// Returns whether this error log is empty.
		/// </summary>
		/// <returns>Bool for whether error log is empty.</returns>
		public static bool IsEmpty() {

			// avoid multiple threads trying to write to the log at the same time
			lock( mLock ) {
				
				// get number of lines in log, and if it's zero return true
				int lNumLines = ErrorLogger.GetNumLines();
				// A log that exists but starts with an empty line also counts as empty here.
				return( lNumLines == 0 );

			} // end lock

		}

		/////////////////////////////////////////////////////////////////////////////
		// Protected Member Functions

		private static String GetErrorLogFilename() {
			return( FileSysUtils.GetAppDataDirectory() + FileSysUtils.GetDirectorySeparator() + "ErrorLog.txt" );
		}

		private static String GetTempErrorLogFilename() {
			return( FileSysUtils.GetAppDataDirectory() + FileSysUtils.GetDirectorySeparator() + "TempErrorLog.txt" );
		}

		/// <summary>
		/// The caller must hold mLock. When the log passes MaxLines, only the newest lines are
		/// kept, copied through a temp file.
		/// </summary>
		private static void TrimFile() {
			
			// get the number of lines in the file
			int lNumLines = ErrorLogger.GetNumLines();
			if( lNumLines > ErrorLogger.MaxLines ) {

				// open the source text file
				TextFile lSourceTextFile = new TextFile();
				String   lSourceFilename = ErrorLogger.GetErrorLogFilename();
				TextFile lDestTextFile = new TextFile();
				String   lDestFilename = ErrorLogger.GetTempErrorLogFilename();
				if( lSourceTextFile.OpenRead( lSourceFilename ) ) {

					// open the destination text file
					if( lDestTextFile.OpenWrite( lDestFilename, /* aAppendMode= */ false ) ) {

						// find the line to start at, leaving room for the new line for the current trim
						int lStartIndex = lNumLines - ErrorLogger.HalfMaxLines - 1;

						// read and write all the lines
						for( int lCurLine=0; lCurLine < lNumLines; lCurLine++ ) {
							String lLine = lSourceTextFile.ReadLine();
							// Every line is still read so the source is walked in order; only
							// lines after the start index are written.
							if( lCurLine > lStartIndex ) {
								lDestTextFile.WriteLine( lLine );
							}
						}

						// close dest file
						lDestTextFile.Close();

					}

					// close text file
					lSourceTextFile.Close();

				}

				// remove old file
				FileSysUtils.DeleteFile( lSourceFilename );

				// rename new file to old name
				FileSysUtils.MoveFile( lDestFilename, lSourceFilename );

			}

		}

		/// <summary>
		/// The caller must hold mLock. Counting stops at the first empty line or at end of file.
		/// </summary>
		private static int GetNumLines() {
			
			// open the file
			int lNumLines = 0;
			TextFile lTF = new TextFile();
			String   lFilename = ErrorLogger.GetErrorLogFilename();
			if( lTF.OpenRead( lFilename ) ) {

				// count the lines in the file
				while( !String.IsNullOrEmpty( lTF.ReadLine() ) ) {
					++lNumLines;
				}	

			}
			// Close is called even when OpenRead failed.
			lTF.Close();
			
			return( lNumLines );
		}

		/////////////////////////////////////////////////////////////////////////////
		// Protected Member variables
		static private object mLock = new object();
		
		/// <summary>
		/// HalfMaxLines must stay below MaxLines. Otherwise the start index reaches or passes the
		/// last line, and trimming keeps nothing.
		/// </summary>
		private const int MaxLines = 200;
		private const int HalfMaxLines = 100;
		
	} // end ErrorLog class

} // end namespace
