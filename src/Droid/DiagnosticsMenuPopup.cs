/*
 * Presents a pop-up list of four diagnostics actions: emailing, uploading or saving a diagnostics
 * zip, or viewing the error log. The constructor builds the list from OptionsAdapter and widens
 * the window to fit the longest label. OnOptionSelected maps the tapped row's RowContent to one
 * handler and then dismisses the pop-up. Each zip action first builds the archive with
 * CompressionUtils.CreateDiagnosticsZip and shows an error dialog and stops if that fails. The log
 * viewer saves the log to a temporary file, kept in mTempLogFilename, and deletes it when the
 * DocumentView reports completion.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;
using System;
using System.Collections.Generic;

namespace WelvaZo.Droid
{
    public class DiagnosticsMenuPopup : PopupWindow
    {
        private enum RowContent
        {
            Email,
            Upload,
            MapFolder,
            View,
        };

        /// <summary>
        /// Pairs a localized label with the action it triggers, so the adapter's row order alone
        /// decides what each row does.
        /// </summary>
        private struct ItemData
        {
            public string mLabel;
            public RowContent mRowContent;

            public ItemData(string aLabel, RowContent aRowContent)
            {
                mLabel = aLabel;
                mRowContent = aRowContent;
            }
        }

        private OptionsAdapter mOptionsAdapter;
        /// <summary>
        /// Set by OnView and read by OnViewComplete, so the file the viewer showed can be deleted
        /// after the viewer closes.
        /// </summary>
        private string mTempLogFilename;

        public DiagnosticsMenuPopup() : base(MainActivity.Instance)
        {
            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(layoutInflater != null);

            View view = layoutInflater.Inflate(Resource.Layout.DiagnosticsMenu, null);

            ContentView = view;
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
            SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupBackground));

            ListView options = ContentView.FindViewById<ListView>(Resource.Id.options_list);

            options.Divider = new Android.Graphics.Drawables.ColorDrawable(AppPalette.PopupListDivider);
            options.DividerHeight = AppPalette.ListViewDividerHeight;

            // Set up the adapter for the options list

            mOptionsAdapter = new OptionsAdapter();
            // The adapter's row positions are what OnOptionSelected receives, so the two must
            // index the same list.
            options.Adapter = mOptionsAdapter;
            options.ItemClick += OnOptionSelected;

            // Make sure the pop-up is wide enough for the longest list item
            this.Width = mOptionsAdapter.GetMinimumWidth();


            // The adapter is built before this point, so GetMinimumWidth can measure its labels.
            Map.UsageTracker.ReportPageView("DiagnosticsMenuPopup");
        }


        void OnOptionSelected(object aSender, ListView.ItemClickEventArgs aArgs)
        {
            // The action is chosen by the row's RowContent, not by its position. Reordering rows
            // in OptionsAdapter therefore does not change which handler runs.
            switch (mOptionsAdapter[aArgs.Position].mRowContent)
            {
                case RowContent.Email:
                    OnEmail();
                    break;

                case RowContent.Upload:
                    OnUpload();
                    break;

                case RowContent.MapFolder:
                    OnMapFolder();
                    break;

                case RowContent.View:
                    OnView();
                    break;

                default:
                    // Every RowContent value has a case, so reaching this branch means an item was
                    // added without a handler.
                    exc.Assert(false);
                    break;
            }

            // The pop-up closes after every option, whether or not the action succeeded. Error
            // dialogs and the log viewer open as separate windows.
            Dismiss();
        }

        void OnEmail()
        {
            // build a diagnostics zip and attach it
            String tempDir = FileSysUtils.GetTempExportDirectory();
            String zipOfMapFolder = FileSysUtils.GetDiagnosticsFileName(tempDir);
            if (!CompressionUtils.CreateDiagnosticsZip(zipOfMapFolder))
            {
                MessageDialog messageDialog = new MessageDialog(Localization.GetString("core_title_error"), Localization.GetString("failed_to_create_diagnostics_file"), MessageDialog.Type.OK, false);

                messageDialog.Show();

                return;
            }
            // In a custom .NET format string, "/" is replaced by the current culture's date
            // separator, so the separator can vary by device locale.
            string date = DateTime.Now.ToString("MM/dd/yyyy");
            string serial = Map.GetProModuleRegCode();
            // Puts the registration code in parentheses when one exists. When it is null or empty,
            // the subject ends with a trailing space after the date.
            string regCode = String.IsNullOrEmpty(serial) ? "" : String.Format("({0})", serial );
		    string subject = String.Format("{0} {1} {2}", Localization.GetString("gmm_diagnostics"), date, regCode);
		    // Unlike the subject, this passes the raw serial, which may be empty, straight into
		    // the localized app-info format.
		    String appInfo = String.Format(Localization.GetString("fmt_diagnostics_email_app_info"), Map.GetAppOS(), Map.GetAppVersion(true), serial);

		    // The body has three blocks separated by blank lines: app info, a note about an
		    // alternate email, and a header for the user's description.
		    String body = String.Format("{0}\n\n\n{1}\n\n\n{2}\n", appInfo, Localization.GetString("include_alt_email"), Localization.GetString("hdr_description_of_issue"));

            MainActivity.Instance.EmailFile(zipOfMapFolder, AppStrings.GetSupportEmail(), subject, body, "application/zip");
        }

        void OnUpload()
        {
            // build a diagnostics zip and upload it
            String tempDir = FileSysUtils.GetTempExportDirectory();
            // Built in the temporary export directory, the same way OnEmail does it, before the
            // zip is handed off for upload.
            String zipOfMapFolder = FileSysUtils.GetDiagnosticsFileName(tempDir);
            if (!CompressionUtils.CreateDiagnosticsZip(zipOfMapFolder))
            {
                MessageDialog messageDialog = new MessageDialog(Localization.GetString("core_title_error"), Localization.GetString("failed_to_create_diagnostics_file"), MessageDialog.Type.OK, false);

                messageDialog.Show();

                return;
            }

            // upload zipOfMapFolder to somewhere
            MainActivity.Instance.UploadFileToFileLocation(zipOfMapFolder, "application/zip");
        }

        void OnMapFolder()
        {
            // build a diagnostics zip and store it in mapfolder
            if (!CompressionUtils.CreateDiagnosticsZip(FileSysUtils.GetDiagnosticsFileName(FileSysUtils.GetMapDirectory())))
            {
                MessageDialog messageDialog = new MessageDialog(Localization.GetString("core_title_error"), Localization.GetString("failed_to_create_diagnostics_file"), MessageDialog.Type.OK, false);

                messageDialog.Show();

                return;
            }
        }

        void OnView()
        {
            mTempLogFilename = FileSysUtils.CreateTempFile("txt");
            // If saving fails, the dialog is shown with an empty title and no viewer opens, so
            // OnViewComplete never runs for this attempt.
            if (!ErrorLogger.Save(mTempLogFilename))
            {
                MessageDialog messageDialog = new MessageDialog("", Localization.GetString("failed_to_create_error_log"), MessageDialog.Type.OK, false);

                messageDialog.Show();

                return;
            }

            DocumentView documentView = new DocumentView(Localization.GetString("error_log"), mTempLogFilename, true, OnViewComplete);
            // Sized to the full display width, and to the height minus the status bar, so the log
            // viewer covers the usable screen.
            documentView.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            documentView.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            documentView.ShowAtLocation(documentView.ContentView, Android.Views.GravityFlags.Center, 0, 0);
        }


        /// <summary>
        /// Passed to DocumentView as its completion callback. It deletes whatever file
        /// mTempLogFilename names at the time the callback runs.
        /// </summary>
        void OnViewComplete()
        {
            // Delete the temporary log file
            FileSysUtils.DeleteFile(mTempLogFilename);
        }

        /// <summary>
        /// The four rows are fixed when the adapter is built, with labels localized once at
        /// construction.
        /// </summary>
        private class OptionsAdapter : BaseAdapter<ItemData>
        {
            private List<ItemData> mItems;

            public OptionsAdapter()
            {
                mItems = new List<ItemData>();
                mItems.Add(new ItemData(Localization.GetString("email_diagnostics"), RowContent.Email));
                mItems.Add(new ItemData(Localization.GetString("upload_diagnostics"), RowContent.Upload));
                mItems.Add(new ItemData(Localization.GetString("copy_diagnostics_to_map_folder"), RowContent.MapFolder));
                mItems.Add(new ItemData(Localization.GetString("view_error_log"), RowContent.View));
            }

            /// <summary>
            /// Measures each label with the same point size that GetView uses, so the measured
            /// widths match the drawn text. Each label has "0000" appended as padding. For example,
            /// if the padded labels measure 180, 240, 210 and 200 pixels, the result is 240. The
            /// caller uses this value to replace the WrapContent width it set earlier.
            /// </summary>
            public int GetMinimumWidth()
            {
                int width = 0;

                TextView textView = new TextView(MainActivity.Instance);
                textView.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                Android.Graphics.Rect bounds = new Android.Graphics.Rect();

                foreach (ItemData itemData in mItems)
                {
                    string control = itemData.mLabel + "0000"; // Add a little extra size margin
                    // GetTextBounds overwrites the same Rect on each pass, so only the running
                    // maximum in width carries forward.
                    textView.Paint.GetTextBounds(control, 0, control.Length, bounds);

                    width = System.Math.Max(bounds.Width(), width);
                }

                return width;
            }

            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override ItemData this[int aPosition]
            {
                get
                {
                    return mItems[aPosition];
                }
            }

            public override int Count
            {
                get
                {
                    return mItems.Count;
                }
            }

            override public View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData itemData = mItems[aPosition];

                View view = aConvertView;
                // Text, colour and size are set on every call, so a recycled row always takes on
                // the current item's label.
                if (view == null)  // if it's not recycled, initialize some attributes
                {
                    LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(layoutInflater != null);
                    view = layoutInflater.Inflate(Resource.Layout.DiagnosticsMenuItem, null);
                }

                TextView label = view.FindViewById<TextView>(Resource.Id.menu_item_label);
                label.Text = itemData.mLabel;
                label.SetTextColor(AppPalette.PopupListEnabledText);
                label.SetTextSize(Android.Util.ComplexUnitType.Pt, AppPalette.MenuPopupLabelTextSizePt);

                return view;
            }
        }
    }
}
