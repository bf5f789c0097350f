/*
 * Shows a popup window that edits one map feature: its layer, classification, name, description,
 * vertices and attributes. The constructor copies the feature into working fields through
 * SetWorkingFeatureData and locks auto-save. The nested adapter then builds every list row from
 * those fields each time it is asked. Row clicks and buttons open sub-views that report back
 * through the public Set... and ...Complete methods. These update a working field, set its
 * modified flag and refresh the list. OK first prompts for any required template attributes one at
 * a time, then CommitChanges writes back only the flagged fields; the popup closes through
 * Dismiss, which unlocks auto-save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using WelvaZo.Core;
using Color = Android.Graphics.Color;

namespace WelvaZo.Droid
{
    public class FeatureEditView : PopupWindow
    {
        /// <summary>
        /// Chooses which row layout the adapter inflates. NumTypes is a count, not a layout:
        /// ViewTypeCount returns it so the list view keeps one recycling pool for each of the three
        /// real layouts.
        /// </summary>
        private enum ItemViewType
        {
            Header,
            Property,
            ImageProperty,
            NumTypes
        }

        /// <summary>
        /// The first six values are fixed list positions, cast directly from the row index in
        /// GetItemData. Attribute marks where attribute rows begin, so list position (int)Attribute
        /// + i shows attribute i. Reordering these values moves rows and changes the index
        /// arithmetic in GetItemData and OnPropertyClicked.
        /// </summary>
        private enum RowContent
        {
            LayerName,
            FeatureType,
            FeatureName,
            FeatureDescription,
            Vertices,       //Points, PolyPoints
            AttributeHeader,
            Attribute
        }

        /// <summary>
        /// Display data for one row. GetItemData builds it fresh on every call and nothing caches
        /// it, so it always reflects the current working fields of the owning view.
        /// </summary>
        private struct ItemData
        {
            public string               mLabel;
            public string               mDetail;
            public bool                 mEditable;
            public RowContent           mRowContent;
            public ItemViewType         mViewType;

            public ItemData(    string aLabel, 
                                string aDetail, 
                                bool aEditable, 
                                RowContent aRowContent,
                                ItemViewType aViewType )
            {
                mLabel              = aLabel;
                mDetail             = aDetail;
                mEditable           = aEditable;
                mRowContent         = aRowContent;
                mViewType           = aViewType;
            }

        }

        /// <summary>
        /// Adapter that holds no row data of its own and reads everything live from the owning
        /// FeatureEditView. After a working field changes, the owner must call NotifyDataSetChanged
        /// so the list asks for rows again and shows the new values.
        /// </summary>
        private class PropertyAdapter : BaseAdapter<ItemData>
        {
            private FeatureEditView         mFeatureEditView;

            public PropertyAdapter( FeatureEditView aFeatureEditView ) : base()
            {
                mFeatureEditView = aFeatureEditView;
            }

            public override long GetItemId(int aPosition)
            {
                return aPosition;
            }

            public override ItemData this[int aPosition]
            {
                get { return GetItemData( aPosition ); }
            }

            public override int Count
            {
                // The fixed rows before the attributes number (int)RowContent.Attribute, which is
                // six. With three attributes the list therefore has 9 rows: positions 0 to 5 are
                // fixed and positions 6 to 8 are attributes 0 to 2.
                get { return (int)RowContent.Attribute + mFeatureEditView.GetAttrCount(); }
            }

            public override int ViewTypeCount
            {
                // Gives three view types, because NumTypes sits after Header, Property and
                // ImageProperty.
                get { return (int)ItemViewType.NumTypes; }
            }

            public override int GetItemViewType(int aPosition)
            {
                return (int)( GetItemData( aPosition ).mViewType );
            }

            /// <summary>
            /// A row that returns false here does not raise item clicks, and GetView draws it in
            /// the disabled text colour. Header rows fall here, and so do rows built as
            /// non-editable, such as the type row of a templated feature or a template attribute
            /// whose value is locked.
            /// </summary>
            public override bool IsEnabled( int aPosition )
            {
                bool isEnabled = true;

                ItemData itemData = GetItemData( aPosition );

                if( (itemData.mViewType == ItemViewType.Header) || (false == itemData.mEditable) )
                {
                    isEnabled = false;
                }

                return isEnabled;
            }

            public override View GetView(int aPosition, View aConvertView, ViewGroup aParent)
            {
                ItemData itemData = GetItemData( aPosition );
                View targetView = aConvertView;

                // A recycled view is reused as it is. Because GetItemViewType and ViewTypeCount
                // are overridden, the list view only hands back a view from the same type's pool,
                // so the fill code below can look up the ids of the matching layout.
                if( null == targetView )
                {
                    LayoutInflater inflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
                    exc.Assert( inflater != null );

                    ItemViewType viewType = (ItemViewType)GetItemViewType( aPosition );
                    switch( viewType )
                    {
                        case ItemViewType.Header:
                            // Inflating with a null root means no parent is used to resolve the
                            // layout's root layout parameters; the list view supplies its own when
                            // it adds the row.
                            targetView = inflater.Inflate( Resource.Layout.list_item_header, null );
                            break;
                        case ItemViewType.Property:
                            targetView = inflater.Inflate( Resource.Layout.list_item_property, null );
                            break;
                        case ItemViewType.ImageProperty:
                            targetView = inflater.Inflate( Resource.Layout.list_item_image_property, null );
                            break;
                        default:
                            exc.Assert( false );
                            break;
                    }
                }

                // This fill step runs for new and recycled views alike. Every field is therefore
                // set on every call, so values left over from whichever row last used the view
                // never show through.
                switch( itemData.mViewType )
                {
                    case ItemViewType.Header:
                    {
                        TextView headerText = targetView.FindViewById<TextView>( Resource.Id.list_item_property_label );
                        headerText.SetBackgroundColor( AppPalette.ViewListHeaderBackground );
                        headerText.SetTextColor( AppPalette.ViewListHeaderText );
                        headerText.Text = itemData.mLabel;
                        break;
                    }
                    case ItemViewType.Property:
                    {
                        // Colour follows IsEnabled, so a locked template attribute or a
                        // non-editable row reads as disabled while still showing its value.
                        Color textColor = IsEnabled( aPosition ) ? AppPalette.ViewListEnabledText : AppPalette.ViewListDisabledText;

                        TextView propertyLabel = targetView.FindViewById<TextView>( Resource.Id.list_item_property_label );
                        propertyLabel.SetTextColor( textColor );
                        propertyLabel.Text = itemData.mLabel;

                        TextView propertyDetail = targetView.FindViewById<TextView>( Resource.Id.list_item_property_detail );
                        propertyDetail.SetTextColor( textColor );
                        propertyDetail.Text = itemData.mDetail;
                        break;
                    }
                    case ItemViewType.ImageProperty:
                    {
                        // The type row uses the image layout: label and classification name as for
                        // a property row, plus a style preview drawn below.
                        Color textColor = IsEnabled( aPosition ) ? AppPalette.ViewListEnabledText : AppPalette.ViewListDisabledText;

                        TextView propertyLabel = targetView.FindViewById<TextView>( Resource.Id.list_item_property_label );
                        propertyLabel.SetTextColor( textColor );
                        propertyLabel.Text = itemData.mLabel;

                        TextView propertyDetail = targetView.FindViewById<TextView>( Resource.Id.list_item_property_detail );
                        propertyDetail.SetTextColor( textColor );
                        propertyDetail.Text = itemData.mDetail;

                        FrameLayout frameLayout = targetView.FindViewById<FrameLayout>( Resource.Id.list_item_image_property_view );
                        // A black frame around a white image background gives the preview a
                        // visible border whatever the drawn style's colours are.
                        frameLayout.SetBackgroundColor( Color.Black );

                        ImageView imageView = targetView.FindViewById<ImageView>( Resource.Id.list_item_image_property_view_preview );
                        imageView.SetBackgroundColor( Color.White );

                        SetItemPreview( imageView );
                        break;
                    }
                    default:
                        exc.Assert( false );
                        break;
                }

                return targetView;
            }

            /// <summary>
            /// Maps a list position to row data. Positions 0 to 5 match the named cases after the
            /// cast to RowContent. Position 6 casts to RowContent.Attribute, which has no case, and
            /// every larger position has no named value, so all of them fall to default and are
            /// treated as attributes. For example, position 8 gives attrIdx 8 - 6 = 2.
            /// </summary>
            private ItemData GetItemData( int aPosition )
            {
                ItemData itemData;

                switch( (RowContent)aPosition )
                {
                    case RowContent.LayerName:
                        itemData = new ItemData(    Localization.GetString( "hdr_layer" ), 
                                                    mFeatureEditView.GetLayerDescription(),
                                                    true,   RowContent.LayerName, 
                                                    ItemViewType.Property );
                        break;
                    case RowContent.FeatureType:
                        // The type row can be edited only when the working layer is not a template
                        // layer. For templated features the classification comes from the
                        // template, or from the style map that SetAttrVal applies.
                        itemData = new ItemData(    Localization.GetString( "hdr_type" ),
                                                    mFeatureEditView.GetClassificationName(),
                                                    false == mFeatureEditView.IsTemplatedFeature(),
                                                    RowContent.FeatureType,
                                                    ItemViewType.ImageProperty );
                        break;
                    case RowContent.FeatureName:
                        itemData = new ItemData(    Localization.GetString( "hdr_name" ),
                                                    mFeatureEditView.GetLabel(),
                                                    true,
                                                    RowContent.FeatureName,
                                                    ItemViewType.Property);
                        break;
                    case RowContent.FeatureDescription:
                        itemData = new ItemData(    Localization.GetString( "hdr_description" ),
                                                    mFeatureEditView.GetDescription(),
                                                    true,
                                                    RowContent.FeatureDescription,
                                                    ItemViewType.Property);
                        break;
                    case RowContent.Vertices:
                        // The vertex row shows no detail text; it only opens the vertex editor.
                        itemData = new ItemData(    Localization.GetString( "hdr_vertices" ),
                                                    "",
                                                    true,
                                                    RowContent.Vertices,
                                                    ItemViewType.Property);
                        break;
                    case RowContent.AttributeHeader:
                        // The attributes header is built non-editable with the Header view type,
                        // so IsEnabled excludes it for both reasons.
                        itemData = new ItemData(    Localization.GetString( "hdr_attributes" ),
                                                    "",
                                                    false,
                                                    RowContent.AttributeHeader,
                                                    ItemViewType.Header);
                        break;
                    default:
                        {
                            int attrIdx = aPosition - (int)RowContent.Attribute;

                            AttrValue attribute = mFeatureEditView.GetAttrVal( attrIdx );

                            // An attribute stays editable unless the working layer is a template
                            // layer whose template lists an attribute with the same name. In that
                            // case that template attribute's mValueEditable decides. Attributes
                            // the template does not list stay editable.
                            bool editable = true;
                            if( mFeatureEditView.IsTemplatedFeature() )
                            {
                                FeatureTemplateMap.Template template = mFeatureEditView.GetTemplate();
                                if( null != template )
                                {
                                    foreach( FeatureTemplateMap.Attribute fa in template.mFeatureAttributes )
                                    {
                                        if( fa.mName == attribute.Name )
                                        {
                                            editable = fa.mValueEditable;
                                            break;
                                        }
                                    }
                                }
                            }

                            string val = attribute.Value;
                            // Only the display text is shortened; the stored value is unchanged.
                            // The notation is cut at its first carriage return, then limited to 30
                            // characters plus "...". For example, a 45-character single-line
                            // notation shows its first 30 characters followed by "...", 33
                            // characters in all.
                            if( attribute.Name == "NOTATION" )
                            {
                                int valEndIdx = val.IndexOf( "\r" );
                                if( -1 != valEndIdx )
                                {
                                    val = val.Substring( 0, valEndIdx );
                                }

                                int maxLen = 30;
                                if( val.Length > maxLen )
                                {
                                    val = val.Substring( 0, maxLen );
                                    val += "...";
                                }
                            }

                            itemData = new ItemData(    attribute.Name,
                                                        val,
                                                        editable,
                                                        RowContent.Attribute,
                                                        ItemViewType.Property);
                            break;
                        }
                }

                return itemData;
            }

            /// <summary>
            /// Draws a 100 by 50 sample of the working style for the feature's type into an
            /// offscreen graphics context, then puts the result on the row's image view. The style
            /// getters return the class default once the classification has been changed, so the
            /// preview follows the user's pick before anything is committed. A type other than
            /// point, line or area leaves the context undrawn.
            /// </summary>
            private void SetItemPreview( ImageView aView )
            {
                int previewWidth = 100;
                int previewHeight = 50;

                GraphicsContextAndroid previewCtx = new GraphicsContextAndroid( previewWidth, previewHeight );

                switch( mFeatureEditView.GetFeatureType() )
                {
                    case Feature.FeatureType.ePoint:
                        RenderUtils.DrawPointPreview( previewCtx, mFeatureEditView.GetPointSymbol(), mFeatureEditView.GetLabelFont() );
                        break;
                    case Feature.FeatureType.eLine:
                        RenderUtils.DrawLinePreview( previewCtx, mFeatureEditView.GetLineStyle(), mFeatureEditView.GetLabelFont() );
                        break;
                    case Feature.FeatureType.eArea:
                        RenderUtils.DrawAreaPreview( previewCtx, mFeatureEditView.GetAreaStyle(), mFeatureEditView.GetLabelFont() );
                        break;
                }

                // The bitmap is taken from the context before the context is disposed.
                aView.SetImageBitmap( previewCtx.ToAndroidGraphicsBitmap() );
                previewCtx.Dispose();
            }

        }

        /// <summary>
        /// Created in the constructor; every edit path calls its NotifyDataSetChanged to redraw
        /// rows from the working fields.
        /// </summary>
        private PropertyAdapter                     mPropertyAdapter;

        /// <summary>
        /// Lets Dismiss close without the unsaved-changes prompt. Paths that have committed,
        /// confirmed a discard, cancelled or deleted set it to true just before calling Dismiss.
        /// </summary>
        private bool                                mIsDismissAllowed;
        /// <summary>
        /// The feature being edited. For a GPS auto-point batch, SetWorkingFeatureData replaces it
        /// with the batch's first point.
        /// </summary>
        private Feature                             mFeature;

        /// <summary>
        /// True exactly when a target overlay for new features was passed in. CommitChanges then
        /// adds the feature to that overlay, and IsModified always reports true.
        /// </summary>
        private bool                                mIsNewFeature;
        /// <summary>
        /// When not null, a batch of points edited as one: the first is shown in the editor, and
        /// the rest copy its committed values in CommitChanges.
        /// </summary>
        private PointList                           mGpsAutoPoints;
        private VectorOverlay                       mNewFeatureOverlay;
            
        /// <summary>
        /// The fields from here on are working copies of the feature's data. Each editable value
        /// has an mIsModified... flag, which the setters set, and CommitChanges writes back only
        /// the flagged values.
        /// </summary>
        private Feature.FeatureType                 mFeatureType;
        private VectorOverlay                       mLayer;
        private bool                                mIsModifiedLayer;
        private ushort                              mClassification;
        private bool                                mIsModifiedClassification;
        private string                              mLabel;
        private bool                                mIsModifiedLabel;
        private string                              mDescription;
        private bool                                mIsModifiedDescription;
        private VertexList                          mVertices;
        private bool                                mIsModifiedVertices;
        private AttrValueList                       mAttributes;
        /// <summary>
        /// Names of the attributes that SetFeatureTemplateProperties added from a template.
        /// ClearFeatureTemplateProperties removes exactly these when the layer changes.
        /// </summary>
        private StringList                          mTemplateAttributeNames;
        /// <summary>
        /// While false, and the template has attributes marked as required input, OK prompts for
        /// their values before committing. Once true, OK commits straight away.
        /// </summary>
        private bool                                mIsRequiredFeatureTemplateAttrsSet;
        private bool                                mIsModifiedAttributes;

        /// <summary>
        /// A non-null aNewFeatureOverlay marks the feature as new; aGpsAutoPoints, when given,
        /// turns the edit into a batch edit of those points.
        /// </summary>
        public FeatureEditView( Feature aFeature, PointList aGpsAutoPoints, VectorOverlay aNewFeatureOverlay ) : base( MainActivity.Instance )
        {
            mFeature                                = aFeature;
            mGpsAutoPoints                          = aGpsAutoPoints;
            mNewFeatureOverlay                      = aNewFeatureOverlay;
            mIsNewFeature                           = null != mNewFeatureOverlay;

            // An existing feature can be deleted; a new one cannot.
            bool isExistingFeature                  = false == mIsNewFeature;

            // Starts false so that closing with unsaved changes asks first.
            mIsDismissAllowed                       = false;

            // Auto-save stays locked for the life of the popup. Only Dismiss unlocks it, and only
            // when the popup actually closes, so every closing path must go through Dismiss.
            Map.Instance.LockAutoSave();

            // Must run before the adapter is created and before IsTemplatedFeature is called
            // below, since both read mLayer and mAttributes, which are set here.
            SetWorkingFeatureData();

            LayoutInflater inflater                 = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
            exc.Assert( inflater != null );

            View contentView                        = inflater.Inflate( Resource.Layout.popup_window_feature_edit, null );
            ContentView                             = contentView;
            Width                                   = ViewGroup.LayoutParams.WrapContent;
            Height                                  = ViewGroup.LayoutParams.WrapContent;
            // A focusable popup takes input focus, so key events such as Back reach it rather than
            // the window behind it.
            Focusable                               = true;
            SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

            contentView.FindViewById<RelativeLayout>( Resource.Id.feaure_edit_root ).SetBackgroundColor( AppPalette.ViewBackground );

            contentView.FindViewById<View>( Resource.Id.fe_header_divider ).SetBackgroundColor( AppPalette.ToolBarBackground );
            contentView.FindViewById<View>( Resource.Id.fe_footer_divider ).SetBackgroundColor( AppPalette.ToolBarBackground );

            TextView titlebarText                   = contentView.FindViewById<TextView>( Resource.Id.feature_edit_title );
            titlebarText.SetBackgroundColor( AppPalette.ToolBarBackground );
            titlebarText.SetTextColor( AppPalette.PopupHeaderText );
            titlebarText.Text = mIsNewFeature ? Localization.GetString( "new_feature" ) : Localization.GetString( "edit_feature" );

            ListView list                           = contentView.FindViewById<ListView>( Resource.Id.list_popup_feature_edit );
            list.Divider                            = new ColorDrawable( AppPalette.ViewListDivider );
            list.DividerHeight                      = AppPalette.ListViewDividerHeight;
            // The adapter receives this popup and reads rows from its working fields, so those
            // fields must already be filled, which SetWorkingFeatureData above has done.
            mPropertyAdapter                        = new PropertyAdapter( this );
            list.Adapter                            = mPropertyAdapter;
            list.ItemClick                          += OnPropertyClicked;


            Button okBtn                            = contentView.FindViewById<Button>( Resource.Id.fe_button_ok );
            okBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            okBtn.Click                             += OnOK;

            Button cancelBtn                        = contentView.FindViewById<Button>( Resource.Id.fe_button_cancel );
            cancelBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            cancelBtn.Click                         += OnCancel;

            Button deleteBtn                         = contentView.FindViewById<Button>( Resource.Id.fe_button_delete );
            deleteBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            // Invisible rather than Gone, so the hidden delete button still takes its space and
            // the other footer buttons keep their positions for new features.
            deleteBtn.Visibility                    = isExistingFeature ? ViewStates.Visible : ViewStates.Invisible;
            deleteBtn.Click                         += OnDelete;

            ImageButton notationBtn                 = contentView.FindViewById<ImageButton>( Resource.Id.fe_button_notation );
            notationBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            notationBtn.Click                       += OnNotation;
            notationBtn.LongClick                   += OnNotationTooltip;

            ImageButton attachImageBtn              = contentView.FindViewById<ImageButton>( Resource.Id.fe_button_image );
            attachImageBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            attachImageBtn.Click                    += OnImage;
            attachImageBtn.LongClick                += OnImageTooltip;

            ImageButton audioBtn                    = contentView.FindViewById<ImageButton>( Resource.Id.fe_button_audio );
            audioBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            audioBtn.Click                          += OnAudio;
            audioBtn.LongClick                      += OnAudioTooltip;

            ImageButton addAttrBtn                  = contentView.FindViewById<ImageButton>( Resource.Id.fe_button_add_attribute );
            addAttrBtn.SetBackgroundColor( AppPalette.ButtonBackground );
            addAttrBtn.Click                        += OnAddAttr;
            addAttrBtn.LongClick                    += OnAddAttrTooltip;


            // A new feature placed on a template layer gets the template's defaults at once:
            // classification, name, description and attributes. The required-values flag stays
            // false, so OK will prompt. In every other case the flag is set to true, so OK commits
            // without prompting, including for an existing feature on a template layer.
            if( mIsNewFeature && IsTemplatedFeature() )
            {
                SetFeatureTemplateProperties();
                Map.UsageTracker.ReportFeatureToTemplate();
            }
            else
            {
                mIsRequiredFeatureTemplateAttrsSet = true;
            }

            Map.UsageTracker.ReportPageView( "FeatureEditView" );
        }

        public VectorOverlay GetLayer()
        {
            return mLayer;
        }

        /// <summary>
        /// Marks the layer modified only when it actually differs. For a new feature, the layer is
        /// still recorded as the default overlay for later new features even when unchanged.
        /// Template attributes are not handled here; EditLayerComplete does that.
        /// </summary>
        public void SetLayer( VectorOverlay aLayer )
        {
            if( mLayer != aLayer )
            {
                mLayer = aLayer;
                mIsModifiedLayer = true;
            }

            if( mIsNewFeature )
            {
                MainActivity.Instance.MainView.SetDefaultNewFeatureOverlay( aLayer );
            }
        }

        public string GetLayerDescription()
        {
            return mLayer.GetDescription();
        }

        public Feature.FeatureType GetFeatureType()
        {
            return mFeatureType;
        }

        public ushort GetClassification()
        {
            return mClassification;
        }

        /// <summary>
        /// Does nothing if the class is unchanged. Otherwise it looks up the default descriptions
        /// of the old and new class. It replaces the working description only when that description
        /// still equals the old class's default, so text the user typed survives, while an
        /// untouched default follows the new class.
        /// </summary>
        public void SetClassification( ushort aClass )
        {
            if( mClassification != aClass )
            {
                ushort prevClass = mClassification;
                mClassification = aClass;
                mIsModifiedClassification = true;

                // Both start empty, so an unknown feature type, after its assertion, compares the
                // description against "" and replaces it with "".
                string prevDesc = "";
                string newDesc = "";
                switch( mFeatureType )
                {
                    case Feature.FeatureType.ePoint:
                        prevDesc = FeaturePoint.GetDefaultDescription( (FeatureClass.PointFeatureClass)prevClass );
                        newDesc = FeaturePoint.GetDefaultDescription( (FeatureClass.PointFeatureClass)mClassification );
                        break;
                    case Feature.FeatureType.eLine:
                        prevDesc = FeatureLine.GetDefaultDescription( (FeatureClass.LineFeatureClass)prevClass );
                        newDesc = FeatureLine.GetDefaultDescription( (FeatureClass.LineFeatureClass)mClassification );
                        break;
                    case Feature.FeatureType.eArea:
                        prevDesc = FeatureArea.GetDefaultDescription( (FeatureClass.AreaFeatureClass)prevClass );
                        newDesc = FeatureArea.GetDefaultDescription( (FeatureClass.AreaFeatureClass)mClassification );
                        break;
                    default:
                        exc.Assert( false );
                        break;
                }

                if( mDescription == prevDesc )
                {
                    mDescription = newDesc;
                }

                // For a new feature, the chosen class becomes the default class for the next new
                // feature of the same type.
                if( mIsNewFeature )
                {
                    switch( mFeatureType )
                    {
                        case Feature.FeatureType.ePoint:
                            MainActivity.Instance.MainView.SetDefaultNewPointFeatureClass( (FeatureClass.PointFeatureClass)mClassification );
                            break;
                        case Feature.FeatureType.eLine:
                            MainActivity.Instance.MainView.SetDefaultNewLineFeatureClass( (FeatureClass.LineFeatureClass)mClassification );
                            break;
                        case Feature.FeatureType.eArea:
                            MainActivity.Instance.MainView.SetDefaultNewAreaFeatureClass( (FeatureClass.AreaFeatureClass)mClassification );
                            break;
                        default:
                            exc.Assert( false );
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The type row shows the default description of the working classification, not the
        /// feature's stored text.
        /// </summary>
        public string GetClassificationName()
        {
            return GetClassificationName( mFeatureType, mClassification );
        }

        /// <summary>
        /// Until the classification has been changed, the feature's own symbol is shown, which can
        /// differ from its class default. After any change, the new class's default symbol is
        /// shown. The type check reads the stored feature; a non-point feature fails the assertion
        /// and gets Dot.
        /// </summary>
        public PointSymbolType GetPointSymbol()
        {
            if( Feature.FeatureType.ePoint == mFeature.GetFeatureType() )
            {
                FeaturePoint pt = (FeaturePoint)mFeature;
                if( mIsModifiedClassification )
                {
                    return FeaturePoint.GetDefaultSymbol( (FeatureClass.PointFeatureClass)mClassification );
                }
                else
                {
                    return pt.GetSymbol();
                }
            }
            else
            {
                exc.Assert( false );
                return PointSymbolType.Dot;
            }
        }

        /// <summary>
        /// Same rule as GetPointSymbol for lines: the stored pen until the classification changes,
        /// then the class default pen; a non-line feature fails the assertion and gets a new Pen.
        /// </summary>
        public UIFactory.Pen GetLineStyle()
        {
            if( Feature.FeatureType.eLine == mFeature.GetFeatureType() )
            {
                FeatureLine line = (FeatureLine)mFeature;
                if( mIsModifiedClassification )
                {
                    return FeatureLine.GetDefaultPenStyle( (FeatureClass.LineFeatureClass)mClassification );
                }
                else
                {
                    return line.GetPenStyle();
                }
            }
            else
            {
                exc.Assert( false );
                return new UIFactory.Pen();
            }
        }

        /// <summary>
        /// Same rule for areas: the stored area style until the classification changes, then the
        /// class default; a non-area feature fails the assertion and gets a new AreaStyle.
        /// </summary>
        public FeatureArea.AreaStyle GetAreaStyle()
        {
            if( Feature.FeatureType.eArea == mFeature.GetFeatureType() )
            {
                FeatureArea area = (FeatureArea)mFeature;
                if( mIsModifiedClassification )
                {
                    return FeatureArea.GetDefaultAreaStyle( (FeatureClass.AreaFeatureClass)mClassification );
                }
                else
                {
                    return area.GetAreaStyle();
                }
            }
            else
            {
                exc.Assert( false );
                return new FeatureArea.AreaStyle();
            }
        }

        public string GetLabel()
        {
            return mLabel;
        }

        /// <summary>
        /// Sets the modified flag whether or not the text changed. EditNameComplete filters out
        /// unchanged names before calling; SetFeatureTemplateProperties does not.
        /// </summary>
        public void SetLabel( string aLabel )
        {
            mLabel = aLabel;
            mIsModifiedLabel = true;
        }

        /// <summary>
        /// The label font comes from the stored feature, so working edits do not affect previews'
        /// font.
        /// </summary>
        public UIFactory.Font GetLabelFont()
        {
            return mFeature.GetLabelFont();
        }

        public string GetDescription()
        {
            return mDescription;
        }

        public void SetDescription( string aDesc )
        {
            mDescription = aDesc;
            mIsModifiedDescription = true;
        }

        /// <summary>
        /// Builds a new VertexList from the working vertices for the vertex editor to work on. The
        /// editor's result comes back only through SetVertexList.
        /// </summary>
        public VertexList GetVertexListCopy()
        {
            return new VertexList( mVertices );
        }

        /// <summary>
        /// Stores the given list object itself and marks the vertices modified.
        /// </summary>
        public void SetVertexList( VertexList aVertices )
        {
            mVertices = aVertices;
            mIsModifiedVertices = true;
        }

        /// <summary>
        /// Drives the adapter's Count, so it must stay equal to the number of attribute rows.
        /// </summary>
        public int GetAttrCount()
        {
            return mAttributes.Count;
        }

        /// <summary>
        /// The index must be below the attribute count, which is asserted; attribute rows use list
        /// position minus six.
        /// </summary>
        public AttrValue GetAttrVal( int aIdx )
        {
            exc.Assert( aIdx < mAttributes.Count );
            return mAttributes[ aIdx ];
        }

        /// <summary>
        /// An index of -1 appends a new attribute. Any other index removes the attribute at that
        /// index and appends the replacement. The list is then re-sorted by name, so positions stay
        /// in name order, and an index a caller held may now refer to a different attribute.
        /// </summary>
        public void SetAttrVal( AttrValue aAttr, int aIdx )
        {
            if( -1 == aIdx )
            {
                mAttributes.Add( aAttr );
            }
            else
            {
                // Removing and re-adding, rather than replacing in place, lets a renamed attribute
                // move to its correct place when SortByName runs.
                mAttributes.RemoveAt( aIdx );
                mAttributes.Add( aAttr );
            }

            mAttributes.SortByName();

            mIsModifiedAttributes = true;

            // On a template layer, an attribute that is the template's style-map attribute can
            // drive the classification. For example, if the style map holds an entry "Oak" → 12
            // and the attribute's new value is "Oak", SetClassification(12) runs. Values with no
            // entry leave the class as it is.
            if( IsTemplatedFeature() )
            {
                FeatureTemplateMap.Template     template = GetTemplate();

                if( null != template )
                {
                    FeatureTemplateMap.Attribute styleAttr = template.GetFeatureStyleMapAttribute();

                    if( null != styleAttr && styleAttr.mName == aAttr.Name )
                    {
                        foreach( KeyValuePair<string, ushort> styleEntry in styleAttr.mStyleMap )
                        {
                            if( styleEntry.Key == aAttr.Value )
                            {
                                SetClassification( styleEntry.Value );
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the index of the first attribute whose name matches exactly,
        /// or -1 if there is none. The -1 suits SetAttrVal's "add new" convention.
        /// </summary>
        public int GetAttrIdx( string aName )
        {
            int idx = -1;

            for( int i = 0; i < mAttributes.Count; ++i )
            {
                if( mAttributes[i].Name == aName )
                {
                    idx = i;
                    break;
                }
            }

            return idx;
        }

        /// <summary>
        /// Removes by position and marks attributes modified; the index must be valid.
        /// </summary>
        public void DeleteAttrVal( int aIdx )
        {
            mAttributes.RemoveAt( aIdx );

            mIsModifiedAttributes = true;
        }

        /// <summary>
        /// Follows the working layer, so picking another layer changes templated status straight
        /// away, before anything is committed.
        /// </summary>
        public bool IsTemplatedFeature()
        {
            return mLayer.IsFeatureTemplateOverlay();
        }

        /// <summary>
        /// The cast requires mLayer to be a FeatureTemplateOverlay; otherwise it throws
        /// InvalidCastException. The returned template can be null, and every caller here checks
        /// for that.
        /// </summary>
        public FeatureTemplateMap.Template GetTemplate()
        {
            string templateName = ((FeatureTemplateOverlay)mLayer).GetTemplateName();

            return MainActivity.Instance.MainView.GetFeatureTemplateMap().GetTemplate( templateName );
        }

        /// <summary>
        /// The notation is kept as an ordinary attribute named NOTATION, so it appears in the
        /// attribute rows and is committed with them.
        /// </summary>
        public string GetNotation()
        {
            return mAttributes.GetAttributeValue( "NOTATION" );
        }

        /// <summary>
        /// A null or empty notation removes the attribute, and marks the attributes modified only
        /// if the attribute existed. Any non-empty value is stored and marks them modified, even
        /// when it equals the old value.
        /// </summary>
        public void SetNotation( string aNotation )
        {
            if( String.IsNullOrEmpty( aNotation ) )
            {
                if( mAttributes.HasAttribute( "NOTATION" ) )
                {
                    mAttributes.Remove( "NOTATION" );
                    mIsModifiedAttributes = true;
                }
            }
            else
            {
                mAttributes.SetAttribute( "NOTATION", aNotation );
                mIsModifiedAttributes = true;
            }
        }

        public void DeleteNotation()
        {
            if( mAttributes.HasAttribute( "NOTATION" ) )
            {
                mAttributes.Remove( "NOTATION" );
                mIsModifiedAttributes = true;
            }
        }

        /// <summary>
        /// Runs after a layer change. It first removes the attributes added from the previous
        /// template, then applies the new template's defaults if asked. Clearing first means
        /// attribute names the two templates share end up with the new defaults instead of being
        /// removed afterwards. After applying a template the flag becomes false, so OK will prompt
        /// for required values.
        /// </summary>
        public void EditLayerComplete( bool aSetTemplateProperties )
        {
            ClearFeatureTemplateProperties();
            if( aSetTemplateProperties )
            {
                SetFeatureTemplateProperties();
                Map.UsageTracker.ReportFeatureToTemplate();
            }

            mIsRequiredFeatureTemplateAttrsSet = false == aSetTemplateProperties;

            mPropertyAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Changes nothing unless the dialog returned OK with a different name, so confirming the
        /// same text does not mark the feature modified.
        /// </summary>
        public void EditNameComplete( TextInputDialog.ReturnCode aCode, string aName )
        {
            if( TextInputDialog.ReturnCode.OK == aCode && mLabel != aName )
            {
                SetLabel( aName );
                mPropertyAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Same rule as EditNameComplete: only OK with different text changes the description and
        /// refreshes the list.
        /// </summary>
        public void EditDescriptionComplete( TextInputDialog.ReturnCode aCode, string aDesc )
        {
            if( TextInputDialog.ReturnCode.OK == aCode && mDescription != aDesc )
            {
                SetDescription( aDesc );
                mPropertyAdapter.NotifyDataSetChanged();
            }
        }

        public void EditVertexListComplete()
        {
        }

        public void EditAttributeComplete( bool aModified )
        {
            if( aModified )
            {
                mPropertyAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Called after each required-value prompt with the index just handled. It advances the
        /// index and either opens the next prompt or, after the last one, refreshes and commits.
        /// With three names: 0 opens prompt 1, 1 opens prompt 2, and 2 advances to 3, which is not
        /// below 3, so the chain finishes.
        /// </summary>
        public void GetRequiredTemplateAttributeValueComplete( StringList aAttrNames, int aNameIdx )
        {
            ++aNameIdx;

            if( aNameIdx < aAttrNames.Count )
            {
                GetRequiredTemplateAttributeValue( aAttrNames, aNameIdx );
            }
            else
            {
                mPropertyAdapter.NotifyDataSetChanged();
                GetRequiredTemplateAttributeValuesComplete();
            }
        }

        public void EditNotationComplete( bool aIsModified )
        {
            if( aIsModified )
            {
                mPropertyAdapter.NotifyDataSetChanged();
            }
        }

        public void ViewAttachedImageComplete( bool aIsModified )
        {
            if( aIsModified )
            {
                mPropertyAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Overrides every close of the popup. When dismissal is allowed or nothing is modified, it
        /// unlocks auto-save and closes. Otherwise it shows an OK dialog and leaves the popup open.
        /// New features always count as modified, so closing one by any path other than OK, Cancel
        /// or Delete always shows the dialog.
        /// </summary>
        public override void Dismiss()
        {
            if( mIsDismissAllowed || false == IsModified() )
            {
                Map.Instance.UnlockAutoSave();
                base.Dismiss();
            }
            else
            {
                MessageDialog msgDlg = new MessageDialog(   "", Localization.GetString( "tap_ok_to_save_changes" ), 
                                                            MessageDialog.Type.OK, true, 0, 
                                                            new MessageDialog.Complete( ConfirmDismiss ) );
                msgDlg.Show();
            }
        }

        /// <summary>
        /// Any result other than OK leaves the popup open. On OK the flag is set before calling
        /// Dismiss again, so the second pass takes the closing branch; CommitChanges is not run on
        /// this path.
        /// </summary>
        private void ConfirmDismiss( MessageDialog.ReturnCode aCode, int aInstance )
        {
            if( MessageDialog.ReturnCode.OK == aCode )
            {
                mIsDismissAllowed = true;
                Dismiss();
            }
        }

        /// <summary>
        /// Disabled rows raise no clicks, so the attributes header never reaches this method. An
        /// attribute row's index is its list position minus six; for example, position 7 gives
        /// attribute 1.
        /// </summary>
        private void OnPropertyClicked( object aSender, AdapterView.ItemClickEventArgs aArgs )
        {
            switch( mPropertyAdapter[aArgs.Position].mRowContent )
            {
                case RowContent.LayerName:
                    OnLayerName();
                    break;
                case RowContent.FeatureType:
                    OnFeatureType();
                    break;
                case RowContent.FeatureName:
                    OnFeatureName();
                    break;
                case RowContent.FeatureDescription:
                    OnFeatureDescription();
                    break;
                case RowContent.Vertices:
                    OnVertices();
                    break;
                case RowContent.Attribute:
                {
                    int attrIdx = aArgs.Position - (int)RowContent.Attribute;
                    OnAttribute( attrIdx );
                    break;
                }

            }
        }

        /// <summary>
        /// Opens the layer chooser full width, with the display height minus the status bar so it
        /// sits below the status bar. The chooser is given this popup to call back into.
        /// </summary>
        private void OnLayerName()
        {
            FeatureEditLayerView view = new FeatureEditLayerView( this );
            // The same sizing is used for every full-screen sub-view opened from this popup.
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        /// <summary>
        /// The type picker starts from the working type and class and the stored label font. Its
        /// result arrives in OnFeatureTypeComplete.
        /// </summary>
        private void OnFeatureType()
        {
            FeatureEditTypeView view = new FeatureEditTypeView( GetFeatureType(), GetClassification(), GetLabelFont(), OnFeatureTypeComplete );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        /// <summary>
        /// Only OK applies the pick. SetClassification may also swap a default description, and the
        /// refresh redraws the type row's name and preview.
        /// </summary>
        private void OnFeatureTypeComplete( FeatureEditTypeView.ReturnCode aCode, ushort aClass )
        {
            if( FeatureEditTypeView.ReturnCode.OK == aCode )
            {
                SetClassification( aClass );
                mPropertyAdapter.NotifyDataSetChanged();
            }
        }

        private void OnFeatureName()
        {
            // The dialog opens with the working label as its starting text and returns through
            // EditNameComplete.
            TextInputDialog textInputDlg = new TextInputDialog(     Localization.GetString( "feature_name" ),
                                                                    mLabel,
                                                                    new TextInputDialog.TextInputComplete( EditNameComplete ) );
            textInputDlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
        }

        private void OnFeatureDescription()
        {
            TextInputDialog textInputDlg = new TextInputDialog(     Localization.GetString( "feature_description" ),
                                                                    mDescription,
                                                                    new TextInputDialog.TextInputComplete( EditDescriptionComplete ) );
            textInputDlg.ShowAutoCentered( MainActivity.Instance.GetLayoutRoot() );
            
        }

        private void OnVertices()
        {
            // The vertex editor receives a separate list built from the working vertices, not
            // mVertices itself.
            FeatureEditVertexListView view = new FeatureEditVertexListView( this, GetVertexListCopy() );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        /// <summary>
        /// Picks the editor for an attribute row, testing in this order: the name NOTATION,
        /// compared ignoring case; then a value that is a local image filename; then a local audio
        /// filename; otherwise the generic attribute editor. Because NOTATION is tested first, a
        /// notation whose value looks like a filename still opens the notation editor.
        /// </summary>
        private void OnAttribute( int aIdx )
        {
            AttrValue attr = GetAttrVal( aIdx );

            if( 0 == String.Compare( "NOTATION", attr.Name, true ) )
            {
                EditNotation();
            }
            else if( Feature.IsLocalImageFilename( attr.Value ) )
            {
                ViewAttachedImage( aIdx );
            }
            else if( Feature.IsLocalAudioFilename( attr.Value ) )
            {
                EditAttachedAudio( aIdx );
            }
            else
            {
                EditAttribute( aIdx );
            }
        }

        /// <summary>
        /// OK does not commit directly. It goes through the required-template-attribute prompts,
        /// which end in CommitChanges and closing the popup.
        /// </summary>
        private void OnOK( object aSender, EventArgs aArgs )
        {
            GetRequiredTemplateAttributeValues();
        }

        /// <summary>
        /// Closes with the flag set, so there is no unsaved-changes prompt and CommitChanges never
        /// runs; a new feature is not added to its overlay. The redraw afterwards refreshes the map
        /// once the popup is gone.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            MainActivity.Instance.MainView.DeleteUnusedSpecialOverlays();
            mIsDismissAllowed = true;
            Dismiss();
            MainActivity.Instance.MainView.RedrawNeeded( false, false, true );
        }

        private void OnDelete(object sender, EventArgs e)
        {
            DeleteFeature();
        }

        private void OnNotation(object sender, EventArgs e)
        {
            EditNotation();
        }

        private void OnImage(object sender, EventArgs e)
        {
            AttachImage();
        }

        private void OnAudio(object sender, EventArgs e)
        {
            // -1 opens the audio editor for a new recording rather than an existing attribute.
            EditAttachedAudio( -1 );
        }

        private void OnAddAttr(object aSender, EventArgs aArgs )
        {
            // -1 asks the attribute editor for a new attribute; SetAttrVal treats -1 the same way.
            EditAttribute( -1 );
        }

        private void OnNotationTooltip( object aSender, View.LongClickEventArgs aArgs )
        {
            MainActivity.Instance.ShowTooltip( aSender, Localization.GetString( "add_edit_notation" ) );
        }

        private void OnImageTooltip( object aSender, View.LongClickEventArgs aArgs )
        {
            MainActivity.Instance.ShowTooltip( aSender, Localization.GetString( "add_view_attached_image" ) );
        }

        private void OnAudioTooltip( object aSender, View.LongClickEventArgs aArgs )
        {
            MainActivity.Instance.ShowTooltip( aSender, Localization.GetString( "add_play_audio_notation" ) );
        }

        private void OnAddAttrTooltip( object aSender, View.LongClickEventArgs aArgs )
        {
            MainActivity.Instance.ShowTooltip( aSender, Localization.GetString( "add_attribute" ) );
        }

        /// <summary>
        /// aIdx is an attribute index, not a list position, or -1 for a new attribute.
        /// </summary>
        private void EditAttribute( int aIdx )
        {
            FeatureEditAttributeView view = new FeatureEditAttributeView( this, aIdx );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        /// <summary>
        /// Passes the whole list of required names and the current index; the chain continues in
        /// GetRequiredTemplateAttributeValueComplete with the same pair.
        /// </summary>
        private void GetRequiredTemplateAttributeValue( StringList aAttrNames, int aNameIdx )
        {
            FeatureEditAttributeView view = new FeatureEditAttributeView( this, aAttrNames, aNameIdx );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        private void EditNotation()
        {
            FeatureEditNotationView view = new FeatureEditNotationView( this );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        private void ViewAttachedImage( int aIdx )
        {
            FeatureEditImageView view = new FeatureEditImageView( this, aIdx );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        /// <summary>
        /// With Left | Bottom gravity, the x offset counts from the left edge and the y offset from
        /// the bottom. An x offset equal to the screen width pushes the menu against the right
        /// edge, and a y offset equal to the bottom toolbar height lifts it above that toolbar.
        /// </summary>
        private void AttachImage()
        {
            ImageSourceMenuPopup selectPopup
                = new ImageSourceMenuPopup( OnAttachedImageSourceSelected );

            int screenWidth = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;

            selectPopup.ContentView.Measure( 0, 0 );

            int popupX = screenWidth;
            int popupY = MainActivity.Instance.GetBottomToolbarHeight();

            selectPopup.ShowAtLocation( selectPopup.ContentView, GravityFlags.Left | GravityFlags.Bottom, popupX, popupY );
        }
        
        /// <summary>
        /// Each source hands the image request to the main activity, passing this popup as the
        /// owner of the result.
        /// </summary>
        private void OnAttachedImageSourceSelected( ImageSourceMenuPopup.Result aResult )
        {
            switch( aResult )
            {
                case ImageSourceMenuPopup.Result.Camera:
                MainActivity.Instance.AttachCameraImage( this, false ); 
                break;
                case ImageSourceMenuPopup.Result.Gallery:
                MainActivity.Instance.AttachGalleryImage( this ); 
                break;
                default:
                exc.Assert( false );
                break;
            }
        }

        /// <summary>
        /// The first attached image is stored under IMAGE_LINK. If that name is already taken, the
        /// attribute list supplies the next free link name, so earlier images are never
        /// overwritten. The list is then re-sorted and refreshed, so the new attribute shows in
        /// name order.
        /// </summary>
        public void AddAttachedImage( string aImageFilename )
        {
            const string imageLinkBaseName = "IMAGE_LINK"; 

            string name = imageLinkBaseName;

            if( mAttributes.HasAttribute( name ) )
            {
                name = mAttributes.GetNextFileLink();
            }

            mAttributes.SetAttribute( name, aImageFilename );

            mAttributes.SortByName();

            mIsModifiedAttributes = true;

            mPropertyAdapter.NotifyDataSetChanged();
        }

        public void EditAttachedAudio( int aIdx )
        {
            FeatureEditAttachedAudioView view = new FeatureEditAttachedAudioView( this, aIdx );
            view.Width = MainActivity.Instance.Resources.DisplayMetrics.WidthPixels;
            view.Height = MainActivity.Instance.Resources.DisplayMetrics.HeightPixels - MainActivity.Instance.GetStatusBarHeight();
            view.ShowAtLocation( view.ContentView, GravityFlags.Center, 0, 0 );
        }

        /// <summary>
        /// Audio always takes the next audio link name from the attribute list, then sorts, flags
        /// the change and refreshes, as for images.
        /// </summary>
        public void AddAttachedAudio( string aAudioFilename )
        {
            mAttributes.SetAttribute( mAttributes.GetNextAudioLink(), aAudioFilename );
            mAttributes.SortByName();
            mIsModifiedAttributes = true;
            mPropertyAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Copies the feature's current values into the working fields and clears every modified
        /// flag. For a GPS batch, mFeature becomes the batch's first point, so the list must not be
        /// empty. Vertices are taken from GetVertexList with index 0. Attributes are sorted so
        /// attribute rows appear in name order.
        /// </summary>
        private void SetWorkingFeatureData()
        {
            if( null != mGpsAutoPoints )
            {
                mFeature = mGpsAutoPoints[0];
            }

            mFeatureType                            = mFeature.GetFeatureType();
            mLayer                                  = mFeature.GetParent();
            mIsModifiedLayer                        = false;
            mClassification                         = GetClassification( mFeature );
            mIsModifiedClassification               = false;
            mLabel                                  = mFeature.GetLabel();
            mIsModifiedLabel                        = false;
            mDescription                            = mFeature.GetDescription();
            mIsModifiedDescription                  = false;
            mVertices                               = new VertexList( mFeature.GetVertexList( 0 ) );
            mIsModifiedVertices                     = false;
            mAttributes                             = new AttrValueList( mFeature.GetAttributeValuePairs() );
            mAttributes.SortByName();
            mTemplateAttributeNames                 = new StringList();
            // Starts false; the constructor decides whether prompts are needed once the template
            // state is known.
            mIsRequiredFeatureTemplateAttrsSet      = false;
            mIsModifiedAttributes                   = false;
        }

        /// <summary>
        /// Turns each type's classification enum into a ushort, so a single field can hold any
        /// type's class. An unknown type fails the assertion and yields 0.
        /// </summary>
        private ushort GetClassification( Feature aFeature )
        {
            ushort classification = 0;
            switch( aFeature.GetFeatureType() )
            {
                case Feature.FeatureType.ePoint:
                    classification = (ushort)( ((FeaturePoint)aFeature).GetClassification() );
                    break;
                case Feature.FeatureType.eLine:
                    classification = (ushort)( ((FeatureLine)aFeature).GetClassification() );
                    break;
                case Feature.FeatureType.eArea:
                    classification = (ushort)( ((FeatureArea)aFeature).GetClassification() );
                    break;
                default:
                    exc.Assert( false );
                    break;
            }

            return classification;
        }

        /// <summary>
        /// Returns the default description of the given class, cast to the enum for the given type;
        /// an unknown type fails the assertion and yields an empty string.
        /// </summary>
        private string GetClassificationName( Feature.FeatureType aType, ushort aClass )
        {
            string classificationName = "";
            switch( aType )
            {
                case Feature.FeatureType.ePoint:
                    classificationName = FeaturePoint.GetDefaultDescription( (FeatureClass.PointFeatureClass)aClass );
                    break;
                case Feature.FeatureType.eLine:
                    classificationName = FeatureLine.GetDefaultDescription( (FeatureClass.LineFeatureClass)aClass );
                    break;
                case Feature.FeatureType.eArea:
                    classificationName = FeatureArea.GetDefaultDescription( (FeatureClass.AreaFeatureClass)aClass );
                    break;
                default:
                    exc.Assert( false );
                    break;
            }

            return classificationName;
        }

        /// <summary>
        /// Applies the working layer's template. With no template defined, it warns and returns
        /// without changing anything. Otherwise it sets the template's default classification
        /// (after asserting that the template type matches the feature type), name and description,
        /// and sets every template attribute to its default value. Existing values with the same
        /// names are overwritten. Each template attribute name is recorded for later removal.
        /// </summary>
        private void SetFeatureTemplateProperties()
        {
            FeatureTemplateMap.Template     template = GetTemplate();

            if( null == template )
            {
                MessageDialog msgDlg = new MessageDialog(   Localization.GetString( "core_title_warning" ),
                                                            Localization.GetString( "template_not_defined" ),
                                                            MessageDialog.Type.OK,
                                                            false, 0, null );
                msgDlg.Show();
                return;
            }

            switch ( mFeatureType )
            {
                case Feature.FeatureType.ePoint:
                    exc.Assert( FeatureTemplateMap.TemplateType.Point == template.mType );
                    // Assigned directly, not through SetClassification, so no description swap
                    // happens and no new-feature default class is recorded; the flag is set by
                    // hand below.
                    mClassification = template.mDefaultFeatureClassification;
                    break;
                case Feature.FeatureType.eLine:
                    exc.Assert( FeatureTemplateMap.TemplateType.Line == template.mType );
                    mClassification = template.mDefaultFeatureClassification;
                    break;
                case Feature.FeatureType.eArea:
                    exc.Assert( FeatureTemplateMap.TemplateType.Area == template.mType );
                    mClassification = template.mDefaultFeatureClassification;
                    break;
                default:
                    exc.Assert( false );
                    break;
            }
            mIsModifiedClassification = true;

            SetLabel( template.mDefaultFeatureName );
            SetDescription( template.mDefaultFeatureDescription );

            // Cleared first, so only the current template's names are recorded.
            mTemplateAttributeNames.Clear();
            foreach( FeatureTemplateMap.Attribute attr in template.mFeatureAttributes )
            {
                AttrValue attrVal = new AttrValue( attr.mName, attr.mDefaultValue );
                mAttributes.SetAttribute( attrVal.Name, attrVal.Value );
                mTemplateAttributeNames.Add( attrVal.Name );
            }
            mIsModifiedAttributes = true;
        }

        /// <summary>
        /// Removes every attribute recorded from the last template, including values the user has
        /// edited since. The flags are set inside the loop, so an empty name list changes nothing.
        /// </summary>
        private void ClearFeatureTemplateProperties()
        {
            foreach( string templateAttributeName in mTemplateAttributeNames )
            {
                mAttributes.Remove( templateAttributeName );
                mIsRequiredFeatureTemplateAttrsSet = false;
                mIsModifiedAttributes = true;
            }
        }

        /// <summary>
        /// Returns the names of template attributes marked as required input, in template order.
        /// The list is empty when the layer is not a template layer or has no template defined.
        /// </summary>
        private StringList GetRequiredAttrNames()
        {
            StringList reqdNames = new StringList();

            if( IsTemplatedFeature() )
            {
                FeatureTemplateMap.Template     template = GetTemplate();

                if( null != template )
                {
                    foreach( FeatureTemplateMap.Attribute attribute in template.mFeatureAttributes )
                    {
                        if( attribute.mValueInputRequired )
                        {
                            reqdNames.Add( attribute.mName );
                        }
                    }
                }
            }

            return reqdNames;
        }

        /// <summary>
        /// Prompts only while the required values are still unset and at least one is required.
        /// Otherwise it marks them done and commits straight away, which is the usual path for
        /// untemplated features.
        /// </summary>
        private void GetRequiredTemplateAttributeValues()
        {
            StringList attrNames = GetRequiredAttrNames();

            if( 
                !mIsRequiredFeatureTemplateAttrsSet 
                &&
                attrNames.Count > 0 
                )
            {
                GetRequiredTemplateAttributeValue( attrNames, 0 );
            }
            else
            {
                mIsRequiredFeatureTemplateAttrsSet = true;
                GetRequiredTemplateAttributeValuesComplete();
            }
        }

        /// <summary>
        /// Commits first, then removes unused special overlays, then sets the flag before Dismiss
        /// so closing skips the unsaved-changes prompt.
        /// </summary>
        private void GetRequiredTemplateAttributeValuesComplete()
        {
            CommitChanges();
            MainActivity.Instance.MainView.DeleteUnusedSpecialOverlays();
            mIsDismissAllowed = true;
            Dismiss();
        }

        /// <summary>
        /// Writes the flagged working values back to the feature. Every applied change asks for a
        /// redraw. Changes to content also set needModified, which marks only existing features,
        /// because a new feature's overlay is marked modified instead. Order matters: a new feature
        /// joins its overlay before any layer reassignment moves it.
        /// </summary>
        private void CommitChanges()
        {
            bool needRedraw = false;
            bool needModified = false;
            if( null != mNewFeatureOverlay )
            {
                mNewFeatureOverlay.AddFeature( mFeature );
                mNewFeatureOverlay.SetModified( true );
                needRedraw = true;
            }

            // Moves the feature to the layer chosen in this popup.
            if( mIsModifiedLayer )
            {
                mFeature.ReassignParent( mLayer );
                needRedraw = true;
            }

            if( mIsModifiedClassification )
            {
                needRedraw = true;
                needModified = true;
                switch( mFeature.GetFeatureType() )
                {
                    case Feature.FeatureType.ePoint:
                        ((FeaturePoint)mFeature).SetClassification( (FeatureClass.PointFeatureClass)mClassification );
                        break;
                    case Feature.FeatureType.eLine:
                        ((FeatureLine)mFeature).SetClassification( (FeatureClass.LineFeatureClass)mClassification );
                        break;
                    case Feature.FeatureType.eArea:
                        ((FeatureArea)mFeature).SetClassification( (FeatureClass.AreaFeatureClass)mClassification );
                        break;
                    default:
                        exc.Assert( false );
                        break;
                }
            }
            if( mIsModifiedLabel )
            {
                mFeature.SetLabel( mLabel );
                needRedraw = true;
                needModified = true;
            }
            if( mIsModifiedDescription )
            {
                mFeature.SetDescription( mDescription );
                needRedraw = true;
                needModified = true;
            }
            // A point takes only the first vertex and, if there are elevations, the first
            // elevation. Lines and areas take the full point list. Elevations are written only
            // when the list holds them, and their units are given as unknown.
            if( mIsModifiedVertices )
            {
                PolyPoint points = mVertices.GetPointList();

                ElevList elevs = mVertices.GetElevList();
                bool hasElevs = mVertices.HasElevList();

                needRedraw = true;
                needModified = true;
                switch( mFeature.GetFeatureType() )
                {
                    case Feature.FeatureType.ePoint:
                        FeaturePoint point = (FeaturePoint)mFeature;
                        point.SetPosition( points[0] );
                        if( hasElevs )
                        {
                            point.SetElevation( elevs[0] );
                        }
                        break;
                    case Feature.FeatureType.eLine:
                    case Feature.FeatureType.eArea:
                    {
                        FeaturePolyPoint polypoint = (FeaturePolyPoint)mFeature;
                        polypoint.SetPoints( points );
                        if( hasElevs )
                        {
                            polypoint.SetVertexElevations( elevs, ElevUnits.Unknown );
                        }
                        break;
                    }
                    default:
                        exc.Assert( false );
                        break;
                }
            }
            if( mIsModifiedAttributes )
            {
                mFeature.SetAttributeValuePairs( mAttributes );
                needRedraw = true;
                needModified = true;
            }

            // For a GPS batch, every point after the first takes the first point's committed
            // parent, class, label and description, plus a new AttrValueList built from its
            // attributes. Each point's elevation is read before its attributes are replaced and
            // written back afterwards, so the point keeps its own elevation.
            if( null != mGpsAutoPoints )
            {
                FeaturePoint ourPoint = (FeaturePoint)mFeature;

                AttrValueList attrs = new AttrValueList( ourPoint.GetAttributeValuePairs() );

                // Numbering continues from the first point's INDEX_IN_LAYER, or from 1 if that is
                // missing. With the index option on and a first index of 4, three more points get
                // 5, 6 and 7.
                string ourIdx = ourPoint.GetAttributeValue( "INDEX_IN_LAYER" );
                int currIdx = 1;
                if( false == String.IsNullOrEmpty( ourIdx ) )
                {
                    currIdx = StringUtils.GetInt32( ourIdx );
                }

                for( int off = 1; off < mGpsAutoPoints.Count; ++off )
                {
                    FeaturePoint thisPt = mGpsAutoPoints[off];

                    thisPt.ReassignParent( ourPoint.GetParent() );
                    thisPt.SetClassification( ourPoint.GetClassification() );
                    thisPt.SetLabel( ourPoint.GetLabel() );
                    thisPt.SetDescription( ourPoint.GetDescription() );

                    float elev = thisPt.GetElevation();
                    AttrValueList thisAttrs = new AttrValueList( attrs );
                    thisPt.SetAttributeValuePairs( thisAttrs );
                    thisPt.SetElevation( elev );

                    if( Map.Configuration.AddIndexAttribute )
                    {
                        ++currIdx;
                        thisPt.SetAttribute( "INDEX_IN_LAYER", currIdx.ToString() );
                    }
                }

                Map.Instance.FinalizeGpsAutoFeaturePoint();
                needRedraw = true;
            }

            // Existing features are marked modified only if content changed; a layer move alone
            // redraws but does not set this.
            if( null == mNewFeatureOverlay && needModified )
            {
                mFeature.SetModified( true );
            }

            // A new point created while GPS averaging is collecting is handed to the averaging
            // controller.
            if(
                mIsNewFeature 
                && 
                true == Map.Instance.GpsAverageController_IsCollecting()
                && 
                Feature.FeatureType.ePoint == mFeature.GetFeatureType()
                )
            {
                FeaturePoint pt = (FeaturePoint)mFeature;
                Map.Instance.AddGpsAveCreatedPoint( pt );
            }

            if( needRedraw )
            {
                // One redraw after all changes, rather than one per change.
                MainActivity.Instance.MainView.RedrawNeeded( true, false, true );
            }
        }

        /// <summary>
        /// Asks a yes/no question; the answer is handled in OnDeleteFeatureConfirm. The delete
        /// button is visible only for existing features.
        /// </summary>
        private void DeleteFeature()
        {
            MessageDialog msgDlg = new MessageDialog(   "", Localization.GetString( "delete_feature_question" ), 
                                                        MessageDialog.Type.YesNo, false, 0, 
                                                        new MessageDialog.Complete( OnDeleteFeatureConfirm ) );
            msgDlg.Show();
        }

        /// <summary>
        /// Only Yes deletes: the feature is marked deleted, the map redrawn and the popup closed
        /// without the unsaved-changes prompt. Any other answer leaves the popup open.
        /// </summary>
        private void OnDeleteFeatureConfirm( MessageDialog.ReturnCode aCode, int aInstance )
        {
            if( aCode == MessageDialog.ReturnCode.Yes )
            {
                mFeature.SetDeleted( true, true );
                MainActivity.Instance.MainView.RedrawNeeded( true, false, true );
                mIsDismissAllowed = true;
                Dismiss();
            }
        }

        /// <summary>
        /// A new feature always counts as modified, since closing without OK would drop it;
        /// otherwise any set flag counts. The template-names list and the required-values flag do
        /// not affect the result.
        /// </summary>
        private bool IsModified()
        {
            if( mIsNewFeature
                ||
                mIsModifiedLayer || mIsModifiedClassification || mIsModifiedLabel || mIsModifiedDescription
                || mIsModifiedVertices || mIsModifiedAttributes )
            {
                return true;
            }
            return false;
        }                   
    }
}
