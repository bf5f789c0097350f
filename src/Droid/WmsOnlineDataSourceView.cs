/*
 * Runs a popup editor that builds an online map data source of WMS or WMTS type from a
 * capabilities URL, a service name and a chosen layer. A private list adapter owns every edited
 * value and the loaded capabilities, and the popup's click handlers read and write it through
 * getters and setters that redraw the list on change. The Connect button checks the URL and
 * service name, moves any query string into the service name, and may ask for a login before
 * loading capabilities. Loading rebuilds the layer rows. OK then appends the projection, format
 * and version options to the service name and hands the source to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using WelvaZo.Core;

namespace WelvaZo.Droid
{
    using static WelvaZo.Core.Map;
    /// <summary>
    /// Popup editor for one new online source. Results go only through the EditComplete callback
    /// given to the constructor.
    /// </summary>
    public class WmsOnlineDataSourceView : PopupWindow
    {
        /// <summary>
        /// Outcome passed to EditComplete. eOK comes with a filled source, and eCancel comes with
        /// null.
        /// </summary>
        public enum ReturnCode
        {
            eOK = 0,
            eCancel
        }

        /// <summary>
        /// Callback run when the user confirms with OK or leaves with Cancel.
        /// </summary>
        public delegate void EditComplete(ReturnCode aCode, OnlineDataSource aSource);

        /// <summary>
        /// Inflates the popup layout, colours the toolbar, wires the OK, Cancel and Connect
        /// buttons, and attaches a SourceAdapter for aType. The adapter starts with the property
        /// rows and a layers header but no layer rows, because no capabilities are loaded yet.
        /// </summary>
        public WmsOnlineDataSourceView(OnlineDataSource.Type aType, EditComplete aEditComplete) : base(MainActivity.Instance)
        {
            mEditComplete = aEditComplete;

            LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
            exc.Assert(inflater != null);

            View contentView = inflater.Inflate(Resource.Layout.wms_online_data_source_layout, null);
            ContentView = contentView;

            // Wrap-content sizing lets the popup take the size of its inflated layout. Focusable
            // lets it take touch and key input ahead of the window beneath.
            Width = WindowManagerLayoutParams.WrapContent;
            Height = WindowManagerLayoutParams.WrapContent;
            Focusable = true;

            SetBackgroundDrawable(new ColorDrawable(AppPalette.PopupBackground));
            ContentView.FindViewById<RelativeLayout>(Resource.Id.wms_source_view_layout).SetBackgroundColor(AppPalette.ViewBackground);

            // TOOL BAR

            // highlight bar
            View highlightView = ContentView.FindViewById<View>(Resource.Id.nav_bar_highlight);
            highlightView.SetBackgroundColor(AppPalette.ToolBarBackground);

            // title
            TextView titleView = ContentView.FindViewById<TextView>(Resource.Id.nav_bar_title_view);
            titleView.SetBackgroundColor(AppPalette.ToolBarBackground);
            titleView.SetTextColor(AppPalette.ToolBarTextColor);
            titleView.Text = GetTitle(aType);

            // OK button
            Button okButton = ContentView.FindViewById<Button>(Resource.Id.nav_bar_ok_button);
            okButton.SetBackgroundColor(AppPalette.ButtonBackground);
            okButton.SetTextColor(AppPalette.ToolBarTextColor);
            okButton.Click += OnOK;

            // cancel button
            Button cancelButton = ContentView.FindViewById<Button>(Resource.Id.nav_bar_cancel_button);
            cancelButton.SetBackgroundColor(AppPalette.ButtonBackground);
            cancelButton.SetTextColor(AppPalette.ToolBarTextColor);
            cancelButton.Click += OnCancel;

            // divider bar
            ContentView.FindViewById<View>(Resource.Id.wms_source_divider_bar).SetBackgroundColor(AppPalette.ToolBarBackground);

            // connect button
            Button connectButton = ContentView.FindViewById<Button>(Resource.Id.wms_source_connect_button);
            connectButton.SetBackgroundColor(AppPalette.ButtonBackground);
            connectButton.SetTextColor(AppPalette.ToolBarTextColor);
            connectButton.Click += OnGetLayers;

            // MAIN CONTENT
            ListView contentLV = ContentView.FindViewById<ListView>(Resource.Id.wms_source_content);
            contentLV.Divider = new ColorDrawable(AppPalette.ViewListDivider);
            contentLV.DividerHeight = AppPalette.ListViewDividerHeight;

            // The adapter is created before ItemClick is wired, because OnSettingClicked reads
            // rows through mSourceAdapter.
            mSourceAdapter = new SourceAdapter(aType);
            contentLV.Adapter = mSourceAdapter;
            contentLV.ItemClick += OnSettingClicked;

            UsageTracker.ReportPageView("WmsOnlineDataSourceView");
        }

        /// <summary>
        /// Builds the toolbar title. Only WMTS and WMS have titles. Any other type asserts and
        /// yields an empty string.
        /// </summary>
        private String GetTitle(OnlineDataSource.Type aType)
        {
            if(OnlineDataSource.Type.WMTS == aType)
                return Localization.GetString("wmts_source");
            
            if(OnlineDataSource.Type.WMS == aType)
                return Localization.GetString("wms_source");

            exc.Assert(false);
            return "";
        }

        /// <summary>
        /// Sends a row tap to its editor by the row's RowContent. The layers header row has no
        /// case, so tapping it does nothing. Layer rows pass their list position, because the
        /// selection is stored as an index into the adapter's rows.
        /// </summary>
        private void OnSettingClicked(object aSender, AdapterView.ItemClickEventArgs aArgs)
        {
            // The indexer returns a copy of the ItemData struct. Only its fields are read here.
            ItemData item = mSourceAdapter[aArgs.Position];

            switch(item.mRowContent)
            {
                case RowContent.GetCapsURL:
                    OnGetCapsURL();
                    break;

                case RowContent.ServiceName:
                    OnServiceName();
                    break;

                case RowContent.Projection:
                    OnProjection();
                    break;

                case RowContent.ImageType:
                    OnImageType();
                    break;

                case RowContent.PreferOldWmsVersion:
                    OnPreferOldWmsVersion();
                    break;

                case RowContent.Layer:
                    OnLayer(aArgs.Position);
                    break;
            }
        }

        /// <summary>
        /// Opens a text dialog prefilled with the current capabilities URL. The value is stored
        /// only when the dialog returns OK.
        /// </summary>
        private void OnGetCapsURL()
        {
            String defaultURL = mSourceAdapter.GetGetCapsURL();
            TextInputDialog inputDlg = new TextInputDialog(Localization.GetString("enter_url"), defaultURL, OnInputGetCapsUrlComplete);
            inputDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
        }

        private void OnInputGetCapsUrlComplete(TextInputDialog.ReturnCode aCode, String aURL)
        {
            if(TextInputDialog.ReturnCode.OK == aCode)
                mSourceAdapter.SetGetCapsURL(aURL);
        }

        /// <summary>
        /// Same pattern as OnGetCapsURL, but for the service name. It is prefilled with the
        /// adapter's current name, which starts as the default for the type, such as "WMS".
        /// </summary>
        private void OnServiceName()
        {
            String defaultName = mSourceAdapter.GetServiceName();
            TextInputDialog inputDlg = new TextInputDialog(Localization.GetString("enter_service_name"), defaultName, OnInputServiceNameComplete);
            inputDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
        }

        private void OnInputServiceNameComplete(TextInputDialog.ReturnCode aCode, String aName)
        {
            if(TextInputDialog.ReturnCode.OK == aCode)
                mSourceAdapter.SetServiceName(aName);
        }

        /// <summary>
        /// Shows a full-screen menu of the projections the selected layer supports. Without a
        /// selected layer (position -1) it shows a message instead, because the projection list
        /// comes from that layer's row.
        /// </summary>
        private void OnProjection()
        {
            if(-1 == mSourceAdapter.GetSelLayer())
            {
                MessageDialog messageDlg = new MessageDialog(Localization.GetString("layer_not_selected"), Localization.GetString("select_layer_for_proj_opts"), MessageDialog.Type.OK);
                messageDlg.Show();

                return;
            }

            StringList projList = mSourceAdapter.GetProjectionList();
            GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();

            String currentProj = mSourceAdapter.GetProjection();
            // Item 0 is "automatic" and list entry i has item ID i + 1. So with projections ["A",
            // "B"] and "B" current, checkIndex ends as 2. If the current value matches nothing,
            // item 0 stays checked.
            int checkIndex = 0;

            items.Add(new GenericMenuView.ItemData(0, Localization.GetString("automatic"), true));
            for(int i = 0; i < projList.Count; i++)
            {
                String proj = projList[i];
                items.Add(new GenericMenuView.ItemData(i + 1, proj, true));

                if(currentProj == proj)
                    checkIndex = i + 1;
            }

            // The menu is sized to the full display width and to the display height minus the
            // status bar, and shown at 0,0.
            GenericMenuView projView = new GenericMenuView(Localization.GetString("select_projection"), items, checkIndex, OnSelectProjectionComplete) { Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels, Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight() };
            projView.ShowAtLocation(projView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        /// <summary>
        /// Maps the menu item ID back to a value. ID 0 stores the localized "automatic" string, and
        /// ID n stores projection list entry n - 1. This relies on the selected layer being
        /// unchanged since the menu was built.
        /// </summary>
        private void OnSelectProjectionComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if(GenericMenuView.ReturnCode.OK == aCode)
            {
                if(0 == aItemID)
                    mSourceAdapter.SetProjection(Localization.GetString("automatic"));
                else
                {
                    StringList projList = mSourceAdapter.GetProjectionList();
                    String proj = projList[aItemID - 1];

                    mSourceAdapter.SetProjection(proj);
                }
            }
        }

        /// <summary>
        /// Same flow as OnProjection, but for the image formats of the selected layer. It is
        /// blocked with a message while no layer is selected.
        /// </summary>
        private void OnImageType()
        {
            if(-1 == mSourceAdapter.GetSelLayer())
            {
                MessageDialog messageDlg = new MessageDialog(Localization.GetString("layer_not_selected"), Localization.GetString("select_layer_for_fmt_opts"), MessageDialog.Type.OK);
                messageDlg.Show();

                return;
            }

            StringList fmtList = mSourceAdapter.GetFormatList();
            GenericMenuView.ItemDataList items = new GenericMenuView.ItemDataList();

            String currentFmt = mSourceAdapter.GetFormat();
            int checkIndex = 0;

            items.Add(new GenericMenuView.ItemData(0, Localization.GetString("automatic"), true));
            for(int i = 0; i < fmtList.Count; i++)
            {
                String fmt = fmtList[i];
                items.Add(new GenericMenuView.ItemData(i + 1, fmt, true));

                if(currentFmt == fmt)
                    checkIndex = i + 1;
            }

            GenericMenuView fmtView = new GenericMenuView(Localization.GetString("select_image_format"), items, checkIndex, OnSelectFormatComplete) { Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels, Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight() };
            fmtView.ShowAtLocation(fmtView.ContentView, GravityFlags.NoGravity, 0, 0);
        }

        /// <summary>
        /// Inverse of the OnImageType numbering. ID 0 means automatic, and ID n means format list
        /// entry n - 1.
        /// </summary>
        private void OnSelectFormatComplete(GenericMenuView.ReturnCode aCode, int aItemID)
        {
            if(GenericMenuView.ReturnCode.OK == aCode)
            {
                if(0 == aItemID)
                    mSourceAdapter.SetFormat(Localization.GetString("automatic"));
                else
                {
                    StringList fmtList = mSourceAdapter.GetFormatList();
                    String fmt = fmtList[aItemID - 1];

                    mSourceAdapter.SetFormat(fmt);
                }
            }
        }

        /// <summary>
        /// Toggles the flag. It decides whether ConnectAuthorization requests WMS 1.1.1 and whether
        /// OnOK may add a VERSION parameter. Already loaded capabilities are not reloaded.
        /// </summary>
        private void OnPreferOldWmsVersion()
        {
            bool oldValue = mSourceAdapter.GetPreferOldWmsVersion();
            mSourceAdapter.SetPreferOldWmsVersion(!oldValue);
        }

        /// <summary>
        /// Tapping the selected layer again clears the selection. Tapping another layer replaces
        /// it, so at most one layer is ever chosen.
        /// </summary>
        private void OnLayer(int aPosition)
        {
            mSourceAdapter.SetSelLayer(aPosition);
        }

        /// <summary>
        /// Finishes editing. It appends the non-automatic projection and format to the service name
        /// as query parameters. For example, "WMS" with projection "A" and format "B" becomes
        /// "WMS&amp;SRS=A&amp;FORMAT=B". With no callback set, the button does nothing and the
        /// popup stays open.
        /// </summary>
        private void OnOK(object aSender, EventArgs aArgs)
        {
            if(mEditComplete != null)
            {
                // This is the adapter's own source object, so the appends below change the source
                // the adapter holds.
                OnlineDataSource source = mSourceAdapter.GetSource();
                // The popup stays open and the callback is not fired unless a layer has been
                // chosen; nothing is appended to the service name before that.
                if(!IsSourceValid(source))
                    return;

                // append projection
                String proj = mSourceAdapter.GetProjection();
                // Both sides come from the same localization call, so the sentinel check works
                // whatever the display language is.
                if(Localization.GetString("automatic") != proj)
                    source.mServiceName += "&SRS=" + proj;

                // append format
                String fmt = mSourceAdapter.GetFormat();
                if(Localization.GetString("automatic") != fmt)
                    source.mServiceName += "&FORMAT=" + fmt;

                // append the old WMS version when preferred
                bool bPreferOld = mSourceAdapter.GetPreferOldWmsVersion();
                // VERSION is added only for WMS, only when the user prefers the old version, only
                // if the service name does not already carry a VERSION parameter, and only if the
                // loaded capabilities report 1.1.1.
                if(OnlineDataSource.Type.WMS == source.mType && bPreferOld && -1 == source.mServiceName.IndexOf("&VERSION"))
                {
                    WmsCapabilities capabilities = mSourceAdapter.GetWmsCapabilities();
                    if(capabilities != null && capabilities.GetVersion() == "1.1.1")
                        source.mServiceName += "&VERSION=1.1.1";
                }

                // The callback runs before Dismiss, so the caller gets the source while the popup
                // is still shown.
                mEditComplete(ReturnCode.eOK, source);
                Dismiss();
            }
        }

        /// <summary>
        /// Unlike OK, Cancel always dismisses the popup, with or without a callback.
        /// </summary>
        private void OnCancel(object aSender, EventArgs aArgs)
        {
            if(mEditComplete != null)
                mEditComplete(ReturnCode.eCancel, null);

            Dismiss();
        }

        /// <summary>
        /// Connect handler. It requires a non-empty URL and service name. It moves any query after
        /// '?' into the service name, then loads capabilities, either directly or after a login
        /// dialog. For example, URL "base?map=a" with service "WMS" becomes URL "base" and service
        /// "WMS&amp;map=a".
        /// </summary>
        private void OnGetLayers(object aSender, EventArgs aArgs)
        {
            String serverURL = mSourceAdapter.GetGetCapsURL();
            String serviceName = mSourceAdapter.GetServiceName();

            if(string.IsNullOrEmpty(serverURL))
            {
                MessageDialog messageDlg = new MessageDialog(Localization.GetString("get_layers"), Localization.GetString("must_specify_server_url"), MessageDialog.Type.OK);
                messageDlg.Show();

                return;
            }

            if(string.IsNullOrEmpty(serviceName))
            {
                // The message is formatted with the default service name for the type, so it can
                // suggest a value such as "WMS".
                MessageDialog messageDlg = new MessageDialog(Localization.GetString("get_layers"), string.Format(Localization.GetString("fmt_must_specify_service_name"), mSourceAdapter.GetDefaultServiceName()), MessageDialog.Type.OK);
                messageDlg.Show();

                return;
            }

            // get rid of any query string on the service address
            int index = serverURL.IndexOf('?');
            // Both fields are written back only when a '?' exists. A bare trailing '?' still
            // shortens the URL but adds nothing to the service name.
            if(-1 != index)
            {
                String query = serverURL.Substring(index + 1);
                serverURL = serverURL.Substring(0, index);

                // move it into the service name
                if(!string.IsNullOrEmpty(query))
                    serviceName += "&" + query;

                // assign back
                mSourceAdapter.SetServiceName(serviceName);
                mSourceAdapter.SetGetCapsURL(serverURL);
            }

            // If WebUtils reports that the URL needs authorization, the login dialog calls
            // ConnectAuthorization with its result. Otherwise ConnectAuthorization is called at
            // once with eOK and empty credentials.
            if(WebUtils.IsAuthorizationRequired(serverURL))
            {
                LoginDialog loginDlg = new LoginDialog(Localization.GetString("enter_data_source_login"), ConnectAuthorization);
                loginDlg.ShowAutoCentered(MainActivity.Instance.GetLayoutRoot());
            }
            else
                ConnectAuthorization(LoginDialog.ReturnCode.eOK, "", "");
        }

        /// <summary>
        /// Loads capabilities for the source type from the stored URL and service name and hands
        /// them to the adapter. This rebuilds the layer rows and clears any layer selection. A
        /// login return code other than eOK does nothing.
        /// </summary>
        private void ConnectAuthorization(LoginDialog.ReturnCode aCode, String aUserName, String aPassword)
        {
            if(LoginDialog.ReturnCode.eOK == aCode)
            {
                String serverURL = mSourceAdapter.GetGetCapsURL();
                String serviceName = mSourceAdapter.GetServiceName();

                // cut query string when presents
                int index = serverURL.IndexOf('?');
                // The query string is cut again here because the stored URL is read back after a
                // possible login step.
                if(-1 != index)
                    serverURL = serverURL.Substring(0, index);

                OnlineDataSource.Type sourceType = mSourceAdapter.GetSource().mType;
                if(OnlineDataSource.Type.WMTS == sourceType)
                {
                    WmtsCapabilities capabilities = new WmtsCapabilities();
                    // LoadFromURL returns a result code. Only OK counts as success.
                    bool success = (ServerCapabilities.LoadFromUrlResult.OK == capabilities.LoadFromURL(serverURL, serviceName, aUserName, aPassword));

                    // WMTS fallback. If the first load fails and the last path component of the
                    // URL is not "WMTS", it retries with "WMTS" appended after a '/' separator.
                    // Only a successful retry replaces the stored URL.
                    if(!success)
                    {
                        String strWMTS = "WMTS";
                        String newURL = serverURL;

                        StringList components = StringUtils.ParseDelimitedString(newURL, new char[] { '/', '\\' }, false, true, true, true);
                        if(components.IsEmpty() || components.Last() != strWMTS)
                        {
                            // retry with the service name appended to the address
                            StringUtils.AppendSlash(ref newURL, '/');
                            newURL += strWMTS;
                        }

                        // If the URL already ended in WMTS, newURL equals serverURL and no second
                        // request is made.
                        if(newURL != serverURL)
                        {
                            success = (ServerCapabilities.LoadFromUrlResult.OK == capabilities.LoadFromURL(newURL, serviceName, aUserName, aPassword));

                            if(success)
                                mSourceAdapter.SetGetCapsURL(newURL);
                        }
                    }

                    // Last attempt. It uses the original URL with empty credentials. The error
                    // dialog separates an unauthorized result from other failures, and on failure
                    // the adapter keeps its previous capabilities.
                    if(!success)
                    {
                        ServerCapabilities.LoadFromUrlResult result = capabilities.LoadFromURL(serverURL, serviceName, "", "");
                        if(ServerCapabilities.LoadFromUrlResult.OK != result)
                        {
                            if(ServerCapabilities.LoadFromUrlResult.FailUnauthorized == result)
                            {
                                MessageDialog messageDlg = new MessageDialog(Localization.GetString("authorization_failure"), Localization.GetString("check_user_name_and_password"), MessageDialog.Type.OK);
                                messageDlg.Show();
                            }
                            else
                            {
                                MessageDialog messageDlg = new MessageDialog(Localization.GetString("failed_to_get_server_capabilities"), Localization.GetString("check_server_url_and_service_name"), MessageDialog.Type.OK);
                                messageDlg.Show();
                            }

                            return;
                        }
                    }

                    // Setting the capabilities rebuilds the rows only when the object differs from
                    // the stored one. A new object is created on each connect, so the rows are
                    // rebuilt every time.
                    mSourceAdapter.SetWmtsCapabilities(capabilities);
                }
                else if(OnlineDataSource.Type.WMS == sourceType)
                {
                    // An empty version string is passed when the user does not prefer 1.1.1.
                    String strVersion = "";
                    if(mSourceAdapter.GetPreferOldWmsVersion())
                        strVersion = "1.1.1";

                    WmsCapabilities capabilities = new WmsCapabilities(strVersion);
                    ServerCapabilities.LoadFromUrlResult result = capabilities.LoadFromURL(serverURL, serviceName, aUserName, aPassword);

                    // WMS makes a single attempt with the given credentials. There is no path or
                    // credential fallback as for WMTS.
                    if(ServerCapabilities.LoadFromUrlResult.OK != result)
                    {
                        if(ServerCapabilities.LoadFromUrlResult.FailUnauthorized == result)
                        {
                            MessageDialog messageDlg = new MessageDialog(Localization.GetString("authorization_failure"), Localization.GetString("check_user_name_and_password"), MessageDialog.Type.OK);
                            messageDlg.Show();
                        }
                        else
                        {
                            MessageDialog messageDlg = new MessageDialog(Localization.GetString("failed_to_get_server_capabilities"), Localization.GetString("check_server_url_and_service_name"), MessageDialog.Type.OK);
                            messageDlg.Show();
                        }

                        return;
                    }

                    mSourceAdapter.SetWmsCapabilities(capabilities);
                }
                else
                    exc.Assert(false);
            }
        }

        /// <summary>
        /// A source is valid only when it holds at least one layer entry. SetSelLayer fills that
        /// entry, so this check means a layer row is selected.
        /// </summary>
        private bool IsSourceValid(OnlineDataSource aSource)
        {
            if(aSource.mLayerNameStyleList.IsEmpty())
            {
                MessageDialog messageDlg = new MessageDialog(Localization.GetString("layer_not_selected"), Localization.GetString("select_layer_to_open"), MessageDialog.Type.OK);
                messageDlg.Show();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Row layout kinds for the list. NumTypes must stay last, because its value is reported as
        /// ViewTypeCount, which the list uses to keep one pool of recycled views per kind.
        /// </summary>
        private enum ItemViewType
        {
            Header = 0,
            Property,
            Layer,
            NumTypes
        }

        /// <summary>
        /// Tells what a row edits. OnSettingClicked and FormatItemValue switch on it. Every layer
        /// and layer-style row shares the Layer value.
        /// </summary>
        private enum RowContent
        {
            GetCapsURL = 0,
            ServiceName,
            Projection,
            ImageType,
            PreferOldWmsVersion,
            LayersHeader,
            Layer
        }

        /// <summary>
        /// One list row. Layer rows carry the layer name, the optional style, and the projections
        /// and formats that layer supports. Other rows keep the empty lists made by the
        /// constructor.
        /// </summary>
        private struct ItemData
        {
            public String mLabel;
            public RowContent mRowContent;
            public ItemViewType mViewType;
            public String mLayerName;
            public String mLayerStyle;
            public StringList mProjectionList;
            public StringList mFormatList;

            /// <summary>
            /// Layer name and style default to empty strings, which is what non-layer rows and
            /// style-less layers use.
            /// </summary>
            public ItemData(String aLabel, RowContent aRowContent, ItemViewType aViewType, String aLayerName = "", String aLayerStyle = "")
            {
                mLabel = aLabel;
                mRowContent = aRowContent;
                mViewType = aViewType;
                mLayerName = aLayerName;
                mLayerStyle = aLayerStyle;
                mProjectionList = new StringList();
                mFormatList = new StringList();
            }
        }

        private class ItemDataList : System.Collections.Generic.List<ItemData>
        {
            public ItemDataList() : base() { }
            public ItemDataList(int aCapacity) : base(aCapacity) { }
        }

        /// <summary>
        /// List adapter that also serves as the editor's model. It holds the source being built,
        /// the projection and format choices, the version flag, the loaded capabilities and the
        /// selected row. Setters call NotifyDataSetChanged only when a value changes, so the list
        /// redraws with the new values.
        /// </summary>
        private class SourceAdapter : BaseAdapter<ItemData>
        {
            /// <summary>
            /// Starts with the type's default service name, "automatic" projection and format, no
            /// capabilities and no selection. SetItemData must run after these fields are set,
            /// because it reads mType and mSource.
            /// </summary>
            public SourceAdapter(OnlineDataSource.Type aType)
            {
                mType = aType;
                mSource = new OnlineDataSource();
                mSource.mType = mType;
                mSource.mServiceName = GetDefaultServiceName();
                mPreferOldWmsVersion = false;

                mProjection = Localization.GetString("automatic");
                mFormat = Localization.GetString("automatic");
                mWmsCapabilities = null;
                mWmtsCapabilities = null;
                mSelLayerPos = -1;

                mItems = new ItemDataList();
                SetItemData();
            }

            public String GetGetCapsURL()
            {
                return mSource.mGetCapsURL;
            }

            public void SetGetCapsURL(String aURL)
            {
                if(mSource.mGetCapsURL != aURL)
                {
                    mSource.mGetCapsURL = aURL;
                    NotifyDataSetChanged();
                }
            }

            public String GetServiceName()
            {
                return mSource.mServiceName;
            }

            public void SetServiceName(String aName)
            {
                if(mSource.mServiceName != aName)
                {
                    mSource.mServiceName = aName;
                    NotifyDataSetChanged();
                }
            }

            /// <summary>
            /// Returns the projection list of the selected row, or a new empty list when nothing is
            /// selected. The row index is the adapter position stored by SetSelLayer.
            /// </summary>
            public StringList GetProjectionList()
            {
                if(-1 != mSelLayerPos)
                    return mItems[mSelLayerPos].mProjectionList;

                return new StringList();
            }

            public StringList GetFormatList()
            {
                if(-1 != mSelLayerPos)
                    return mItems[mSelLayerPos].mFormatList;

                return new StringList();
            }

            public String GetProjection()
            {
                return mProjection;
            }

            public void SetProjection(String aProj)
            {
                if(mProjection != aProj)
                {
                    mProjection = aProj;
                    NotifyDataSetChanged();
                }
            }

            public String GetFormat()
            {
                return mFormat;
            }

            public void SetFormat(String aFormat)
            {
                if(mFormat != aFormat)
                {
                    mFormat = aFormat;
                    NotifyDataSetChanged();
                }
            }

            public bool GetPreferOldWmsVersion()
            {
                return mPreferOldWmsVersion;
            }

            public void SetPreferOldWmsVersion(bool aPrefer)
            {
                if(mPreferOldWmsVersion != aPrefer)
                {
                    mPreferOldWmsVersion = aPrefer;
                    NotifyDataSetChanged();
                }
            }

            public int GetSelLayer()
            {
                return mSelLayerPos;
            }

            /// <summary>
            /// aPos is a row index in mItems. The source's layer list is cleared first, so it holds
            /// either nothing or the one layer and style of the newly selected row. The list is
            /// redrawn in both cases to update the check marks.
            /// </summary>
            public void SetSelLayer(int aPos)
            {
                mSource.mLayerNameStyleList.Clear();

                if(mSelLayerPos == aPos)
                    mSelLayerPos = -1;
                else
                {
                    mSelLayerPos = aPos;

                    ItemData item = mItems[aPos];
                    OnlineDataSource.LayerNameStyle layerNameStyle = new OnlineDataSource.LayerNameStyle();

                    layerNameStyle.mName = item.mLayerName;
                    layerNameStyle.mStyle = item.mLayerStyle;

                    mSource.mLayerNameStyleList.Add(layerNameStyle);
                }

                NotifyDataSetChanged();
            }

            public WmsCapabilities GetWmsCapabilities()
            {
                return mWmsCapabilities;
            }

            /// <summary>
            /// A new capabilities object rebuilds all rows. SetItemData clears the selection, so a
            /// reconnect always leaves no layer chosen.
            /// </summary>
            public void SetWmsCapabilities(WmsCapabilities aCapabilities)
            {
                if(mWmsCapabilities != aCapabilities)
                {
                    mWmsCapabilities = aCapabilities;
                   
                    SetItemData();
                    NotifyDataSetChanged();
                }
            }

            public WmtsCapabilities GetWmtsCapabilities()
            {
                return mWmtsCapabilities;
            }

            public void SetWmtsCapabilities(WmtsCapabilities aCapabilities)
            {
                if(mWmtsCapabilities != aCapabilities)
                {
                    mWmtsCapabilities = aCapabilities;

                    SetItemData();
                    NotifyDataSetChanged();
                }
            }

            /// <summary>
            /// Returns the live source object, not a copy. Callers such as OnOK change it in place.
            /// </summary>
            public OnlineDataSource GetSource()
            {
                return mSource;
            }

            /// <summary>
            /// Maps the source type to its default service name. Types outside these four assert
            /// and return an empty string.
            /// </summary>
            public String GetDefaultServiceName()
            {
                switch(mType)
                {
                    case OnlineDataSource.Type.WCS: return "WCS";
                    case OnlineDataSource.Type.WFS: return "WFS";
                    case OnlineDataSource.Type.WMS: return "WMS";
                    case OnlineDataSource.Type.WMTS: return "WMTS";

                    default:
                        exc.Assert(false);
                        break;
                }

                return "";
            }

            /// <summary>
            /// Row IDs are just positions. They change whenever SetItemData rebuilds the list.
            /// </summary>
            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override ItemData this[int aPosition]
            {
                get { return mItems[aPosition]; }
            }

            public override int Count
            {
                get { return mItems.Count; }
            }

            public override int ViewTypeCount
            {
                get { return (int) ItemViewType.NumTypes; }
            }

            public override int GetItemViewType(int aPosition)
            {
                return (int) mItems[aPosition].mViewType;
            }

            /// <summary>
            /// Inflates a layout only when the list gives no recycled view. Recycling is safe
            /// because GetItemViewType makes the list hand back only a view of the same kind. The
            /// row is then filled every time, including the check mark on the selected layer.
            /// </summary>
            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData item = mItems[aPosition];
                View view = aConvertView;

                if(view == null)
                {
                    LayoutInflater inflater = (LayoutInflater) MainActivity.Instance.GetSystemService(Context.LayoutInflaterService);
                    exc.Assert(inflater != null);

                    switch((ItemViewType) GetItemViewType(aPosition))
                    {
                        case ItemViewType.Header:
                            {
                                view = inflater.Inflate(Resource.Layout.wms_online_data_header_view, null);
                                break;
                            }

                        case ItemViewType.Property:
                            {
                                view = inflater.Inflate(Resource.Layout.wms_online_data_property_view, null);
                                break;
                            }

                        case ItemViewType.Layer:
                            {
                                view = inflater.Inflate(Resource.Layout.layer_item_view, null);
                                break;
                            }

                        default:
                            exc.Assert(false);
                            break;
                    }
                }

                switch((ItemViewType) GetItemViewType(aPosition))
                {
                    case ItemViewType.Header:
                        {
                            TextView labelView = view.FindViewById<TextView>(Resource.Id.wms_source_item_label_view);
                            labelView.SetBackgroundColor(AppPalette.ViewListHeaderBackground);
                            labelView.SetTextColor(AppPalette.ViewListHeaderText);
                            labelView.Text = item.mLabel;

                            break;
                        }

                    case ItemViewType.Property:
                        {
                            TextView labelView = view.FindViewById<TextView>(Resource.Id.wms_source_item_label_view);
                            labelView.SetTextColor(AppPalette.ViewListEnabledText);
                            labelView.Text = item.mLabel;

                            TextView valueView = view.FindViewById<TextView>(Resource.Id.wms_source_item_value_view);
                            valueView.SetTextColor(AppPalette.ViewListEnabledText);
                            valueView.Text = FormatItemValue(aPosition);

                            break;
                        }

                    case ItemViewType.Layer:
                        {
                            CheckedTextView nameView = view.FindViewById<CheckedTextView>(Resource.Id.layer_item_name_view);
                            nameView.SetTextColor(AppPalette.ViewListEnabledText);
                            nameView.Text = item.mLabel;
                            // The check mark is worked out from mSelLayerPos, not from view state,
                            // so recycled layer views never keep a stale check.
                            nameView.Checked = aPosition == mSelLayerPos;
                            break;
                        }

                    default:
                        exc.Assert(false);
                        break;
                }

                return view;
            }

            /// <summary>
            /// Rebuilds every row from scratch. It first resets the selection and the source's
            /// layer list, because old row indices would no longer match. It adds the property rows
            /// in a fixed order, then the version row for WMS only, the layers header, and the
            /// layer rows of any loaded capabilities.
            /// </summary>
            private void SetItemData()
            {
                mItems.Clear();
                mSelLayerPos = -1;
                mSource.mLayerNameStyleList.Clear();

                // This label is a fixed string, while the other labels come from Localization.
                mItems.Add(new ItemData("Server URL (Get Capabilities)", RowContent.GetCapsURL, ItemViewType.Property));
                mItems.Add(new ItemData(String.Format(Localization.GetString("fmt_service_name_most_use"), GetDefaultServiceName()), RowContent.ServiceName, ItemViewType.Property));
                mItems.Add(new ItemData(Localization.GetString("projection"), RowContent.Projection, ItemViewType.Property));
                mItems.Add(new ItemData(Localization.GetString("image_format"), RowContent.ImageType, ItemViewType.Property));

                if(OnlineDataSource.Type.WMS == mType)
                    mItems.Add(new ItemData(Localization.GetString("prefer_wms_1_1_1"), RowContent.PreferOldWmsVersion, ItemViewType.Property));

                mItems.Add(new ItemData(Localization.GetString("hdr_layers"), RowContent.LayersHeader, ItemViewType.Header));

                if(OnlineDataSource.Type.WMS == mType)
                    AddWmsLayers();
                else if(OnlineDataSource.Type.WMTS == mType)
                    AddWmtsLayers();
            }

            /// <summary>
            /// Adds rows only when capabilities are loaded. Top-level layers start with an empty
            /// parent prefix.
            /// </summary>
            private void AddWmsLayers()
            {
                exc.Assert(OnlineDataSource.Type.WMS == mType);

                if(mWmsCapabilities != null)
                {
                    WmsCapabilities.LayerList layerList = mWmsCapabilities.GetLayerList();

                    for(int i = 0; i < layerList.Count; i++)
                        AddWmsLayer(layerList[i], "");
                }
            }

            /// <summary>
            /// Depth-first walk. Each layer row comes before its children, and its style rows come
            /// after all of its descendants. Labels build up the parent titles, so layer "A" with
            /// child "B" gives rows "A" and "A | B". A style titled "S" on "A" gives "A | &lt;style
            /// header&gt; S".
            /// </summary>
            private void AddWmsLayer(WmsCapabilities.Layer aLayer, String aParents)
            {
                StringList projList = WmsCapabilities.GetCompatibleProjections(aLayer);
                StringList fmtList = WmsCapabilities.GetCompatibleFormats(aLayer);

                String layer_label = aParents + aLayer.mTitle;
                // The row keeps the layer's name for the request and its title only for display.
                ItemData item = new ItemData(layer_label, RowContent.Layer, ItemViewType.Layer, aLayer.mName);

                item.mProjectionList = projList;
                item.mFormatList = fmtList;

                mItems.Add(item);

                // After this line, aParents includes this layer's own title, so both child rows
                // and this layer's style rows show it as a prefix.
                aParents += aLayer.mTitle + " | ";

                for(int i = 0; i < aLayer.mChildLayers.Count; i++)
                    AddWmsLayer(aLayer.mChildLayers[i], aParents);

                // A style gets its own row only when it has both a title and a name. That row
                // reuses the layer's name and its supported lists and adds the style name.
                for(int i = 0; i < aLayer.mStyleList.Count; i++)
                {
                    String title = aLayer.mStyleList[i].mTitle;
                    if(!String.IsNullOrEmpty(title))
                    {
                        if(!String.IsNullOrEmpty(aLayer.mStyleList[i].mName))
                        {
                            layer_label = aParents + "<" + Localization.GetString("hdr_style") + "> " + title;
                            item = new ItemData(layer_label, RowContent.Layer, ItemViewType.Layer, aLayer.mName, aLayer.mStyleList[i].mName);
                            item.mProjectionList = projList;
                            item.mFormatList = fmtList;

                            mItems.Add(item);
                        }
                    }
                }
            }

            /// <summary>
            /// WMTS layers are walked as one flat list, with no parent prefixes and no style rows.
            /// </summary>
            private void AddWmtsLayers()
            {
                exc.Assert(OnlineDataSource.Type.WMTS == mType);

                if(mWmtsCapabilities != null)
                {
                    WmtsCapabilities.LayerList layerList = mWmtsCapabilities.GetLayerList();

                    for(int i = 0; i < layerList.Count; i++)
                        AddWmtsLayer(layerList[i]);
                }
            }

            private void AddWmtsLayer(WmtsCapabilities.Layer aLayer)
            {
                StringList projList = WmtsCapabilities.GetCompatibleProjections(aLayer);
                StringList fmtList = WmtsCapabilities.GetCompatibleFormats(aLayer);

                String layer_label = aLayer.mTitle;
                // The layer's ID, not its title, is stored as the layer name sent with the source.
                ItemData item = new ItemData(layer_label, RowContent.Layer, ItemViewType.Layer, aLayer.mID);

                item.mProjectionList = projList;
                item.mFormatList = fmtList;

                mItems.Add(item);
            }

            /// <summary>
            /// Builds the value text shown beside a property row from the adapter's current state.
            /// Header and layer rows match no case and get an empty string.
            /// </summary>
            private String FormatItemValue(int aPosition)
            {
                ItemData item = mItems[aPosition];
                String value = "";

                switch(item.mRowContent)
                {
                    case RowContent.GetCapsURL:
                        value = mSource.mGetCapsURL;
                        break;

                    case RowContent.ServiceName:
                        value = mSource.mServiceName;
                        break;

                    case RowContent.Projection:
                        value = mProjection;
                        break;

                    case RowContent.ImageType:
                        value = mFormat;
                        break;

                    case RowContent.PreferOldWmsVersion:
                        value = mPreferOldWmsVersion ? Localization.GetString("yes") : Localization.GetString("no");
                        break;
                }

                return value;
            }

            /// <summary>
            /// Source type fixed at construction. It decides the default service name, whether the
            /// version row appears, and which capabilities build the layer rows.
            /// </summary>
            private OnlineDataSource.Type mType;
            private ItemDataList mItems;
            private OnlineDataSource mSource;
            private bool mPreferOldWmsVersion;
            private String mProjection;
            private String mFormat;
            private WmsCapabilities mWmsCapabilities;
            private WmtsCapabilities mWmtsCapabilities;
            /// <summary>
            /// Index into mItems of the selected layer row, or -1 when none is selected. It is
            /// reset by SetItemData and toggled by SetSelLayer.
            /// </summary>
            private int mSelLayerPos;
        }

       
        /// <summary>
        /// May be null. OnOK then does nothing, and OnCancel only dismisses the popup.
        /// </summary>
        private EditComplete mEditComplete;
        /// <summary>
        /// Holds all editing state. It is created in the constructor and read by every handler.
        /// </summary>
        private SourceAdapter mSourceAdapter;
    }
}
