/*
 * Displays a dialog with a text message, built from the BusyView layout, inflated and shown
 * through MainActivity.Instance, which must be set before construction. The dialog is built once
 * in the constructor. SetMessage changes its text, SetCancelable sets whether the user can dismiss
 * it, and Show and Hide display and dismiss it.
 */
using Android.App;
using Android.Views;
using Android.Widget;

namespace WelvaZo.Droid
{
    class BusyView
    {
        private Dialog mDlg;
        private TextView mMessageView;
        public BusyView()
        {
            AlertDialog.Builder Bldr = new AlertDialog.Builder(MainActivity.Instance);
            View LO = ((LayoutInflater)MainActivity.Instance.GetSystemService(global::Android.Content.Context.LayoutInflaterService)).Inflate(Resource.Layout.BusyView, null);
            mMessageView = LO.FindViewById<TextView>(Resource.Id.BVMessage);
            Bldr.SetView(LO);
            mDlg = Bldr.Create();
        }

        public void SetMessage(string aMessage)
        {
            mMessageView.Text = aMessage;
        }

        public void SetCancelable(bool aCancelable)
        {
            mDlg.SetCancelable(aCancelable);
        }

        public void Show()
        {
            mDlg.Show();
        }

        public void Hide()
        {
            mDlg.Dismiss();
        }
    }
}
