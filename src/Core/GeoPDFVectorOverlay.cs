
/*
 * Gives a GeoPDF source a vector overlay identity by passing the file name to the base
 * VectorOverlay constructor and storing the description. It holds no state of its own, so Unload
 * has nothing to release.
 */
namespace WelvaZo.Core
{
  public class GeoPDFVectorOverlay : VectorOverlay
  {
    public GeoPDFVectorOverlay(string aFilename, string aDesc) : base(aFilename)
    {
      SetDescription(aDesc);
    }

    public bool Load(GeoPDF aGeoPDF, GeoPDFImportOptions aOptions)
    {
      exc.Assert(false);

      return false;
    }

    public override bool Load()
    {

      exc.Assert(false);

      return false;
    }
    
    public override void Unload()
    {
      
    }

    public static bool Export(string aFilename, GeoPDFExportOptions aOptions, VectorOverlayList aOverlays, Rectangle2Dd aExportBounds)
    {
      return false;
    }

  } // end of class GeoPDFVectorOverlay
}
