using System;

namespace WelvaZo.Core {

	/// <summary>
	/// Class used for tracking usage of the app to better direct future development efforts.  The class
	/// has functions that are called to track various app features.  The functions themselves make a call
	/// to the platform-specific tracking functions if the feature is enabled.
	/// </summary>
	public class UsageTracker {
		
		/// <summary>
		/// Enum that identifies the mode that was used to place the point vertex in a vector feature.
		/// </summary>
		public enum FeatureCreateMode {
			ManualTap,
			GpsTap,
			GpsAutoDistance,
			GpsAutoTime,
			StrikeAndDip
		}

		/// <summary>
		/// Enum that identifies the type of point used to create the vector feature.
		/// </summary>
		public enum FeatureCreateType {
			Point,
			Line,
			Area
		}

		/// <summary>
		/// Enum that identifies the source imagery was attached from.
		/// </summary>
		public enum ImageSource {
			Camera,
			Library
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public UsageTracker() {
			// Null means no analytics object is set, so every Report method does nothing until
			// Initialize is given one.
			this.mGA = null;
		}

		/// <summary>
		/// Initalizes the usage tracker with the implementation of the IGoogleAnalytics
		/// object for the platform.  A nil value indicates no tracking will be performed.
		/// </summary>
		/// <param name="aGA">Object implementing the IGoogleAnalytics interface.</param>
		public void Initialize( IGoogleAnalytics aGA ) {
			// Passing null turns tracking off again, because every method checks mGA before using
			// it.
			this.mGA = aGA;
		}

		/// <summary>
		/// Enable/disable usage tracking
		/// </summary>
		/// <param name="aEnabled">Flag for whether usage tracking is enabled.</param>
		public void Enable( bool aEnabled ) {

			if( this.mGA != null ) {
				// Enabling or disabling is passed to the analytics object. With no object set, the
				// call does nothing and the setting is not remembered for later.
				this.mGA.Enable( aEnabled );
			}

		}

		/// <summary>
		/// Reports the specified load package event with layer count information.
		/// </summary>
		/// <param name="aNumVectorLayers">Number of vector layers in the package being tracked.</param>
		/// <param name="aNumRasterLayers">Number of raster layers in the package being tracked.</param>
		/// <param name="aNumGridLayers">Number of grid layers in the package being tracked.</param>
		/// <param name="aNumTemplateLayers">Number of template layers in the package being tracked.</param>
		public void ReportLoadPackage( uint aNumVectorLayers, uint aNumRasterLayers, uint aNumGridLayers, uint aNumTemplateLayers ) {

			if( this.mGA != null ) {
				
				String lLabel = this.FormatLayerCounts( aNumVectorLayers, aNumRasterLayers, aNumGridLayers, aNumTemplateLayers );
				// The label lists the counts in the order vector, raster, grid, template, for
				// example "3,1,0,2". Reports depend on this order.
				this.mGA.ReportEvent( "PACKAGE", "LOAD", lLabel );

			}
			
		}

		/// <summary>
		/// Reports the specified save package event with layer count information.
		/// </summary>
		/// <param name="aNumVectorLayers">Number of vector layers in the package being tracked.</param>
		/// <param name="aNumRasterLayers">Number of raster layers in the package being tracked.</param>
		/// <param name="aNumGridLayers">Number of grid layers in the package being tracked.</param>
		/// <param name="aNumTemplateLayers">Number of template layers in the package being tracked.</param>
		public void ReportSavePackage( uint aNumVectorLayers, uint aNumRasterLayers, uint aNumGridLayers, uint aNumTemplateLayers ) {

			if( this.mGA != null ) {
				
				String lLabel = this.FormatLayerCounts( aNumVectorLayers, aNumRasterLayers, aNumGridLayers, aNumTemplateLayers );
				this.mGA.ReportEvent( "PACKAGE", "SAVE", lLabel );

			}
			
		}

		/// <summary>
		/// Reports the specified email receive event.
		/// </summary>
		public void ReportEmailPackageReceive() {
			
			if( this.mGA != null ) {
				// Events with no extra detail send an empty label instead of null.
				this.mGA.ReportEvent( "PACKAGE", "EMAIL_RECEIVE", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified email send event.
		/// </summary>
		public void ReportEmailPackageSend() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "PACKAGE", "EMAIL_SEND", "" );
			}

		}

		/// <summary>
		/// Reports the specified cloud download event.
		/// </summary>
		public void ReportCloudDownload() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "PACKAGE", "CLOUD_DOWNLOAD", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified cloud upload event.
		/// </summary>
		public void ReportCloudUpload() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "PACKAGE", "CLOUD_UPLOAD", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified share events.
		/// </summary>
		public void ReportFileShare() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "PACKAGE", "FILE_SHARE", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select digitizer tool event.
		/// </summary>
		public void ReportSelectDigitizerTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "DIGITIZER", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select measure tool event.
		/// </summary>
		public void ReportSelectMeasureTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "MEASURE", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select calculate volume tool event.
		/// </summary>      
		public void ReportSelectCalculateVolumeTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "VOLUME", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select calculate viewshed tool event.
		/// </summary>
		public void ReportSelectCalculateViewshedTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "VIEWSHED", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select search features tool event.
		/// </summary>
		public void ReportSelectSearchFeaturesTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "SEARCH", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select search addresses tool event.
		/// </summary>
		public void ReportSelectSearchAddressTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "SEARCH_ADDRESS", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified select GPS average tool event.
		/// </summary>
		public void ReportSelectGpsAverageTool() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "TOOL", "GPS_AVERAGE", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified create vector feature event.
		/// </summary>
		/// <param name="aCreateType">Type of the vector feature created.</param>
		/// <param name="aCreateMode">Mode used to create vector feature.</param>
		public void ReportFeatureCreate( FeatureCreateType aCreateType, FeatureCreateMode aCreateMode ) {
			
			if( this.mGA != null ) {

				// create the label for the event
				String lLabel = String.Format( "{0},{1}", this.FeatureCreateTypeToString( aCreateType ), this.FeatureCreateModeToString( aCreateMode ) );

				// report the event
				this.mGA.ReportEvent( "FEATURE", "CREATE", lLabel );
			}
			
		}
		
		/// <summary>
		/// Reports a special feature create event to track if users are taking advantage
		/// of the quick take photo feature.
		/// </summary>
		public void ReportQuickPicturePoint() {
			
			if( this.mGA != null ) {

				// create the label for the event
				String lLabel = String.Format( "{0},{1}", this.FeatureCreateTypeToString( FeatureCreateType.Point ), "QUICK_PICTURE_POINT" );

				// report the event
				this.mGA.ReportEvent( "FEATURE", "CREATE", lLabel );

			}
			
		}

		/// <summary>
		/// Reports a special feature create event to track whether users are
		/// taking advantage of the new create bulk picture point feature.
		/// </summary>
		public void ReportBulkPicturePoint() {
			
			if( this.mGA != null ) {

				// create the label for the event
				String lLabel = String.Format( "{0},{1}", this.FeatureCreateTypeToString( FeatureCreateType.Point ), "BULK_PICTURE_POINT" );

				// report the event
				this.mGA.ReportEvent( "FEATURE", "CREATE", lLabel );

			}
			
		}


		/// <summary>
		/// Reports the specified edit vector feature event.
		/// </summary>		
		public void ReportFeatureEdit() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "FEATURE", "EDIT", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified create feature from template event.
		/// </summary>
		public void ReportFeatureToTemplate() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "FEATURE", "TEMPLATE", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified add vector attribute event.
		/// </summary>		
		public void ReportFeatureAddAttribute() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "FEATURE", "ADD_ATTRIBUTE", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified add vector attribute notation event.
		/// </summary>
		public void ReportFeatureAddNotation() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "FEATURE", "ADD_NOTATION", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified add vector attribute audio notation event.
		/// </summary>
		public void ReportFeatureAddAudioNotation() {
			
			if( this.mGA != null ) {
				this.mGA.ReportEvent( "FEATURE", "ADD_AUDIO_NOTATION", "" );
			}
			
		}

		/// <summary>
		/// Reports the specified attached image to active vector feature event.
		/// </summary>
		/// <param name="aSource">Source of the image being attached.</param>
		public void ReportFeatureAttachImage( ImageSource aSource ) {
			
			if( this.mGA != null ) {
				String lLabel = this.ImageSourceToString( aSource );
				this.mGA.ReportEvent( "FEATURE", "ATTACH_IMAGE", lLabel );
			}
			
		}

		/// <summary>
		/// Reports the view of a page by name.
		/// </summary>
		/// <param name="aPageName">Name of page viewed.</param>
		public void ReportPageView( String aPageName ) {

			if( this.mGA != null ) {

				// The page name becomes the label as given; null or empty is passed straight
				// through.
				this.mGA.ReportEvent( "UI", "PAGE_VIEW", aPageName );

			}

		}

		///////////////////////////////////////////////////////////////////
		// Protect Member Functions

		private String FormatLayerCounts( uint aNumVectorLayers, uint aNumRasterLayers, uint aNumGridLayers, uint aNumTemplateLayers ) {

			// The four counts are joined with commas and no spaces, for example "3,1,0,2".
			return( String.Format( "{0},{1},{2},{3}", aNumVectorLayers, aNumRasterLayers, aNumGridLayers, aNumTemplateLayers ) );

		}

		private String FeatureCreateTypeToString( FeatureCreateType aType ) {

			// Values outside the enum, such as a cast integer, fall back to this default.
			String lStr = "UNKNOWN";
			switch( aType ) {
				case FeatureCreateType.Point:
					lStr = "POINT";
					break;

				case FeatureCreateType.Line:
					lStr = "LINE";
					break;

				case FeatureCreateType.Area:
					lStr = "AREA";
					break;

			}

			return( lStr );
		}

		private String FeatureCreateModeToString( FeatureCreateMode aMode ) {
			
			// When a new FeatureCreateMode is added, it needs a case here or it will be reported
			// as UNKNOWN.
			String lStr = "UNKNOWN";
			switch( aMode ) {
				case FeatureCreateMode.ManualTap:
					lStr = "MANUAL_TAP";
					break;

				case FeatureCreateMode.GpsTap:
					lStr = "GPS_TAP";
					break;

				case FeatureCreateMode.GpsAutoDistance:
					lStr = "GPS_AUTO_DIST";
					break;

				case FeatureCreateMode.GpsAutoTime:
					lStr = "GPS_AUTO_TIME";
					break;

				case FeatureCreateMode.StrikeAndDip:
					lStr = "STRIKE_AND_DIP";
					break;

			}

			return( lStr );
		}

		private String ImageSourceToString( ImageSource aSource ) {

			// The fallback label here is spelled differently from the one in the other converters.
			String lStr = "UNKNONW";
			switch( aSource ) {
				case ImageSource.Camera:
					lStr = "CAM";
					break;

				case ImageSource.Library:
					lStr = "LIB";
					break;
			}

			return( lStr );
		}

		///////////////////////////////////////////////////////////////////
		// Protected Member Variables
		private IGoogleAnalytics mGA;
	}

} // end namespace
