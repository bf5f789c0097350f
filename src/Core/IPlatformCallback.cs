namespace WelvaZo.Core
{
   /// <summary>
   /// Provides a set of callback functions that the Core or a Core module may call to
   /// request that the platform-specific (Android, iOS, Windows, etc.) respond in some
   /// way.  The core makes no assumptions about the implementation of the callbacks beyond
   /// the documented behavior.
   /// </summary>
   public abstract class IPlatformCallback
   {
      /// <summary>
      /// Checks if the current Android device has high resolution screen
      /// </summary>
      public abstract bool IsHighResAndroidDevice();

      /// <summary>
      /// Provides the root storage directory to read/write files to LOCAL internal storage
      /// </summary>
      /// <returns>Absolute path to the root internal storage directory</returns>
      public abstract string GetAndroidInternalStoragePath();

      /// <summary>
      /// Provides the current storage directory for EXTERNAL storage
      /// </summary>
      /// <returns>Absolute path to root storage directory</returns>
      public abstract string GetAndroidExternalStoragePath();

      /// <summary>
      /// If the system requests a dark mode UI of light mode UI
      /// True if the system should display in Dark mode UI
      /// </summary>
      public abstract bool IsDarkMode();


      /// <summary>
      /// Creates a graphics context, which is a platform specific way to draw into a display buffer,
      /// screen, Bitmap or whatever you want to implement that allows drawing lines, polygons, and text.
      /// </summary>
      /// <param name="aWidth">Desired width in pixels of the graphics context to create</param>
      /// <param name="aHeight">Desired height in pixels of the graphics context to create</param>
      /// <returns>a new instance of a IGraphicsContext (or platform-specific subclass)</returns>
      public abstract IGraphicsContext CreateGraphicsContext(int aWidth, int aHeight);

      /// <summary>
      /// Creates an IProgressReporter, which allows the Core to report on the progress of certain
      /// overlay, tiling, and other operations that take a long time to complete
      /// </summary>
      /// <returns>A platform-specific IProgressReporter instance</returns>
      public abstract IProgressReporter CreateProgressReporter();

      /// <summary>
      /// Loads an image file into the specified Bitmap object
      /// </summary>
      /// <param name="aFilename">Filename of image to load</param>
      /// <param name="aImage">Bitmap output</param>
      /// <returns>True on success</returns>
      public abstract bool LoadImage(string aFilename, ref Bitmap aImage);

      /// <summary>
      /// Callback requesting that the platform-specific user interface implementation perform an incremental
      /// redraw into the platforms display surface.
      /// </summary>
      /// <param name="aGC">Graphics context to draw into</param>
      public abstract void IncrementalRedraw(IGraphicsContext aGC);

      /// <summary>
      /// Displays a message dialog
      /// </summary>
      /// <param name="aTitle">Title of message dlg window</param>
      /// <param name="aMsg">Message to display</param>
      public abstract void ShowMessageDlg(string aTitle, string aMsg);

      /// <summary>
      /// Displays the feature edit dialog box
      /// </summary>
      /// <param name="aFeature">Feature to edit</param>
      /// <param name="aNewFeatureOverlay">Feature being added to a new vector layer instead of
      ///   being saved into an existing editable vector layer (only used if aFeature is in edit mode)</param>
      public abstract void ShowFeatureEditDlg(Feature aFeature, VectorOverlay aNewFeatureOverlay);

      /// <summary>
      /// Called when the platform should refresh it's toolbox state when the map's active controller changes
      /// (format conversion vs. running tools)
      /// </summary>
      public abstract void OnActiveControllerChanged();

      /// <summary>
      /// Called when the platform should refresh it's toolbox, if it supports this module, when the
      /// pro module status changes
      /// </summary>
      public abstract void OnProModuleStatusChanged();
      
      /// <summary>
      /// Called when the platform receives a new GPMC NMEA sentence over the TCP connection
      /// </summary>
      /// <param name="aSentence">NMEA sentence received in GPMC format</param>
      public abstract void OnAdvancedGpsNmeaSentence(string aSentence);

      /// <summary>
      /// Called when an advanced GPS is connected and the location is updated
      /// </summary>
      /// <param name="aLocation">New GPS location</param>
      public abstract void OnAdvancedGpsLocationUpdate(GpsLocation aLocation);

      /// <summary>
      /// Called when an advanced compass indicates a new heading
      /// </summary>
      /// <param name="aHeadingTrueNorthDeg">New heading in degrees relative to true north</param>
      public abstract void OnAdvancedGpsHeadingUpdate(float aHeadingTrueNorthDeg);
   }
}
