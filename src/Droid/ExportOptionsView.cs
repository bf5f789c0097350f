/*
 * Popup shell that only stores a completion callback, which reports OK or Cancel together with a
 * Core.ExportOptions value; the constructor creates no content or layout.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

namespace WelvaZo.Droid
{
  public class ExportOptionsView : PopupWindow
  {
    public enum ReturnCode
    {
      OK,
      Cancel,
    }
    public delegate void Completed( ReturnCode aCode, Core.ExportOptions aOptions );

    public ExportOptionsView( Completed aCompleted ) : base( MainActivity.Instance )
    {
      mCompleted = aCompleted;
    }

    protected Completed mCompleted;
  }
}
