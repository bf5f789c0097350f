using System;

namespace WelvaZo.Core {
	/// <summary>
	/// Handles the logging of NMEA sentences received from a GPS receiver.
	/// When enabled, all NMEA sentences received by the app's TrackLog
	/// are saved to a file.  The log is saved when GPS logging is disabled, 
	/// or the file can be saved manually.
	/// </summary>
	public class NmeaLogger {

		/// <summary>
		/// Constructor
		/// </summary>
		public NmeaLogger() {
			this.mIsEnabled = false;
			this.mLock = new object();
			// The buffer is flushed once it reaches this size, so memory use stays bounded during
			// long recordings.
			this.mSentenceBuffer = new StringList( NmeaLogger.MaxBufferSize );
			this.mNumSentences = 0;

		}

		/// <summary>
		/// Enables/disables receiving of all NMEA sentences from a GPS
		/// receiver.
		/// </summary>
		/// <param name="aIsEnabled">Flag for whether to enable NMEA logging,
		/// or disable it.</param>
		public void Enable( bool aIsEnabled ) {

			// The flag is set before the clear or save. AddSentence checks it outside the lock, so
			// a sentence in flight during the switch can still be added or dropped.
			this.mIsEnabled = aIsEnabled;

			if( this.mIsEnabled ) {
				// Turning logging on wipes both the buffer and the file from the last session.
				// Turning it off only flushes the buffer to disk.
				Clear();
			}
			else {
				SaveBuffer();
			}

		}

		/// <summary>
		/// Gets whether NMEA sentence are currently being recorded.
		/// </summary>
		/// <returns>Flag indicating whether NMEA logging is enabled.</returns>
		public bool IsEnabled() {
			return( this.mIsEnabled );
		}

		/// <summary>
		/// Adds the specified NMEA sentence to the log.
		/// </summary>
		/// <param name="aSentence">NMEA sentence to add.</param>
		public void AddSentence( String aSentence ) {

			if( this.mIsEnabled ) {

				// avoid multiple threads trying to write to the log at the same time
				lock( mLock ) {

					this.mSentenceBuffer.Add( aSentence );
					// This counts every sentence since the last Clear, including ones already
					// flushed. IsEmpty therefore keeps reporting false after a flush empties the
					// buffer.
					++this.mNumSentences;
					// The equality check works because each flush empties the buffer, so Count can
					// never pass MaxBufferSize.
					if( this.mSentenceBuffer.Count == MaxBufferSize ) {
						SaveBuffer();
					}

				} // end lock

			} // end if is enabled

		} // end AddSentence

		/// <summary>
		/// Clears the sentence log.
		/// </summary>
		public void Clear() {

			// avoid multiple threads trying to write to the log at the same time
			lock( mLock ) {

				this.mSentenceBuffer.Clear();
				// mNumSentences goes back to zero together with the file, so IsEmpty matches what
				// is on disk.
				FileSysUtils.DeleteFile( this.GetNmeaLogFilename() );
				this.mNumSentences = 0;

			}

		}

		/// <summary>
		/// Gets whether the sentence log is empty.
		/// </summary>
		/// <returns>Flag indicating whether the sentence log is empty.</returns>
		public bool IsEmpty() {
			int lNumSentences = 0;
			lock( this.mLock ) {
				lNumSentences = this.mNumSentences;
			}
			return lNumSentences == 0;
		}

		/// <summary>
		/// Saves the log the specified file.
		/// </summary>
		/// <param name="aFilename">Filename to save log to.</param>
		/// <returns>Flag indiciating whether log was saved successfully.</returns>
		public bool Save( String aFilename ) {

			bool lSuccessful = false;

			// The lock is taken before SaveBuffer, which locks again. C# locks can be re-entered
			// on the same thread, so this does not deadlock.
			lock( mLock ) {

				// save any lines currently in the buffer
				this.SaveBuffer();

				// get the path to the file
				String lLogFile = this.GetNmeaLogFilename();

				// if the file exists, save it
				if( FileSysUtils.FileExists( lLogFile ) ) {

					// copy it to the new destination
					FileSysUtils.CopyFile( lLogFile, aFilename );
					// This reports success whenever the file exists; the result of the copy is not
					// checked.
					lSuccessful = true;

				}

			}

			return lSuccessful;

		}

		/////////////////////////////////////////////////////////////////////////////
		// Protected Member Functions

		private String GetNmeaLogFilename() {

			return( FileSysUtils.GetAppDataDirectory() + FileSysUtils.GetDirectorySeparator() + "NmeaLog.txt" );

		}

		private void SaveBuffer() {

			// Some callers already hold mLock. Taking it again is allowed because the lock is
			// re-entrant.
			lock( mLock ) {

				// save the lines in the buffer
				if( this.mSentenceBuffer.Count > 0 ) {

					// get the saved log file
					TextFile lTextFile = new TextFile();
					String   lFilename = this.GetNmeaLogFilename();
					// Append mode adds to earlier flushes in the same session. The buffer is
					// cleared even when the open fails, so those sentences are lost.
					if( lTextFile.OpenWrite( lFilename, /* aAppendMode= */ true ) ) {

						// write out all lines
						foreach( String lStr in this.mSentenceBuffer ) {
							lTextFile.WriteLine( lStr );
						}

						lTextFile.Close();

					}

					// clear the buffer
					this.mSentenceBuffer.Clear();

				}

			}

		}

		/////////////////////////////////////////////////////////////////////////////
		// Protected Member variables
		private const int MaxBufferSize = 1024;
		private bool mIsEnabled;
		private Object mLock;
		private StringList mSentenceBuffer;
		private int mNumSentences;
	}

} // end namespace
