/*
 * Base popup window for choosing import options; it only stores the Completed callback, which
 * subclasses call with a ReturnCode and the chosen ImportOptions when the user finishes.
 */
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    // base class with setup and teardown for the popup window that shows the import options
    // for a given file type
    public class ImportOptionsView : PopupWindow
    {
        public enum ReturnCode
        {
            OK = 0,
            Cancel = 1
        }

        public delegate void Completed(ReturnCode aCode, ImportOptions aOptions);


        public ImportOptionsView(Completed aCompleted) :
            base(MainActivity.Instance)
        {
            mCompleted = aCompleted;
        }

        /// <summary>
        /// Protected so derived views can invoke it.
        /// </summary>
        protected Completed mCompleted;
    }    
}
