/*
 * Shows a popup for adding or editing one name/value attribute of the feature held by a
 * FeatureEditView. It reads the starting row from that view and writes the result back through
 * SetAttrVal. Setup matches the attribute against the feature's template to decide three things:
 * whether the name is fixed, whether the value may change or must be entered, and whether the
 * value is picked from allowed or style-map values (ValueAdapter) or typed as free text. OK runs
 * Validate, which either shows an error dialog or reaches OnValidateComplete(true); that stores
 * the attribute, reports back to the owning view and dismisses. Cancel and a confirmed Delete also
 * report back through the owning view before dismissing.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using WelvaZo.Core;
using static WelvaZo.Core.FeatureTemplateMap;

namespace WelvaZo.Droid {
	using static WelvaZo.Core.Map;

	public class FeatureEditAttributeView : PopupWindow {
       private FeatureEditView mFeatureEditView;
       private EditText mName;
       private EditText mValue;
       /// <summary>
       /// Set only when the value is chosen from a list. OnValidateComplete reads the value from
       /// this adapter when it is non-null and otherwise from mValue. Initialize assigns exactly
       /// one of the two.
       /// </summary>
       private ValueAdapter mValueListAdapter;
       /// <summary>
       /// Row index handed to SetAttrVal and DeleteAttrVal; -1 when the attribute has no existing
       /// row.
       /// </summary>
       private int mIdx;
       /// <summary>
       /// Non-null only when opened through the required-attribute constructor. It and
       /// mRequiredAttrNameIdx are handed back to GetRequiredTemplateAttributeValueComplete, and
       /// their presence also makes the popup count as a new attribute.
       /// </summary>
       private StringList mRequiredAttrNames;
       private int mRequiredAttrNameIdx;
       /// <summary>
       /// Both flags come from the matched template attribute. Either one selects the list layout,
       /// and Validate then skips the typed-value type check.
       /// </summary>
       private bool mUsingAllowedValues;
       private bool mUsingStyleMapValues;

       /// <summary>
       /// Opens the popup for an existing row, or for a new attribute when aIdx is -1.
       /// </summary>
       public FeatureEditAttributeView( FeatureEditView aFeatureEditView,int aIdx ) : base( MainActivity.Instance ) {
            Initialize( aFeatureEditView,aIdx,null,-1 );
       }

       /// <summary>
       /// Opens the popup for one entry of a list of required attribute names; aRequiredAttrNameIdx
       /// must be a valid index into aRequiredAttrNames.
       /// </summary>
       public FeatureEditAttributeView( FeatureEditView aFeatureEditView,StringList aRequiredAttrNames,int aRequiredAttrNameIdx ) {
            Initialize( aFeatureEditView,-1,aRequiredAttrNames,aRequiredAttrNameIdx );
       }

       /// <summary>
       /// Shared setup for both constructors. It resolves the row and matches it to the template
       /// first, because the flags computed there decide which layout is inflated and which
       /// controls are focusable or hidden.
       /// </summary>
       private void Initialize( FeatureEditView aFeatureEditView,int aIdx,StringList aRequiredAttrNames,int aRequiredAttrNameIdx ) {
            mFeatureEditView = aFeatureEditView;
            mIdx = aIdx;
            mRequiredAttrNames = aRequiredAttrNames;
            mRequiredAttrNameIdx = aRequiredAttrNameIdx;

            if ( mRequiredAttrNames != null ) {
                 // A required name that already exists in the feature resolves to its row, so its
                 // current value is preloaded. When the name is not found, the -1 branch below
                 // builds a fresh AttrValue with that name and an empty value.
                 mIdx = mFeatureEditView.GetAttrIdx( mRequiredAttrNames[mRequiredAttrNameIdx] );
            }

            // Required-name popups count as new even when the name was found, so they keep the
            // new-attribute title and hide Delete.
            bool isNewAttr = ( mIdx == -1 || mRequiredAttrNames != null );

            AttrValue av;
            // With no existing row the name starts from the required attribute name, if any,
            // otherwise from a default AttrValue, and template matching below runs against it.
            if ( mIdx == -1 ) {
                 av = ( mRequiredAttrNames != null ) ? new AttrValue( mRequiredAttrNames[mRequiredAttrNameIdx],"" ) : new AttrValue();
            } else {
                 av = mFeatureEditView.GetAttrVal( mIdx );
            }

            FeatureTemplateMap.Attribute templateAttr = null;

            bool isTemplatedAttr = false;
            bool isValueEditable = true;
            bool isValueInputRequired = false;
            mUsingAllowedValues = false;
            mUsingStyleMapValues = false;

            // Template names match ignoring case, and the first match wins. For an untemplated
            // feature or an unmatched name, the defaults above stand: the value is editable,
            // optional and entered as free text.
            if ( mFeatureEditView.IsTemplatedFeature() ) {
                 foreach ( FeatureTemplateMap.Attribute attr in mFeatureEditView.GetTemplate().mFeatureAttributes ) {
                      if ( String.Compare( attr.mName,av.Name,true ) == 0 ) {
                           templateAttr = attr;
                           isTemplatedAttr = true;
                           isValueEditable = templateAttr.mValueEditable;
                           isValueInputRequired = templateAttr.mValueInputRequired;
                           mUsingAllowedValues = templateAttr.HasAllowedValues();
                           mUsingStyleMapValues = templateAttr.HasStyleMap();

                           break;
                     }
                }
            }

            LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
            exc.Assert( layoutInflater != null );
            View view = null;

            // Allowed values take precedence over a style map when a template attribute has both.
            // Either way the list layout is used, and that layout provides the value list in place
            // of a text field.
            if ( mUsingAllowedValues || mUsingStyleMapValues ) {
                 view = layoutInflater.Inflate( Resource.Layout.feature_edit_attribute_list,null );
            } else {
                 view = layoutInflater.Inflate( Resource.Layout.feature_edit_attribute,null );
            }
            ContentView = view;

            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;
            Focusable = true;
		    SetBackgroundDrawable( new ColorDrawable( AppPalette.PopupBackground ) );

            ContentView.FindViewById<RelativeLayout>( Resource.Id.popup_layout ).SetBackgroundColor( AppPalette.ViewBackground );

            ContentView.FindViewById<View>( Resource.Id.hdr_divider ).SetBackgroundColor( AppPalette.ToolBarBackground );
            TextView title = ContentView.FindViewById<TextView>( Resource.Id.hdr_text );
            title.SetBackgroundColor( AppPalette.ToolBarBackground );
            title.SetTextColor( AppPalette.PopupHeaderText );
            title.Text = isNewAttr ? Localization.GetString( "new_attribute" ) : Localization.GetString( "edit_attribute" );

            TextView nameLabel = ContentView.FindViewById<TextView>( Resource.Id.name_lbl );
            nameLabel.SetBackgroundColor( AppPalette.ViewBackground );
            nameLabel.SetTextColor( AppPalette.ViewText );
            nameLabel.Text = isTemplatedAttr ? Localization.GetString( "name_template_constant" ) : Localization.GetString( "hdr_name" );
            mName = ContentView.FindViewById<EditText>( Resource.Id.name );
            mName.SetTextColor( AppPalette.ViewText );
            // A template attribute's name cannot be changed because its field is made
            // non-focusable; other names remain editable.
            mName.Focusable = !isTemplatedAttr;
            mName.SetSingleLine( true );
            mName.ImeOptions = ImeAction.Next;
            mName.Text = av.Name;

            TextView valueLabel = ContentView.FindViewById<TextView>( Resource.Id.value_lbl );
            valueLabel.SetBackgroundColor( AppPalette.ViewBackground );
            valueLabel.SetTextColor( AppPalette.ViewText );
            valueLabel.Text = isValueEditable ? Localization.GetString( "hdr_value" ) : Localization.GetString( "value_template_constant" );

            if ( mUsingAllowedValues ) {
                 ListView values = ContentView.FindViewById<ListView>( Resource.Id.value_list );
                 values.Divider = new ColorDrawable( AppPalette.ViewListDivider );
                 values.DividerHeight = AppPalette.ListViewDividerHeight;
                 values.Focusable = isValueEditable;
                 // The current value is passed in so an existing choice appears checked.
                 // ValueAdapter falls back to row 0 when the value is not among the choices, as
                 // with the empty value of a new attribute.
                 mValueListAdapter = new ValueAdapter( templateAttr.mAllowedValues,av.Value );
                 values.Adapter = mValueListAdapter;
                 values.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>( OnValueClicked );
            } else if ( mUsingStyleMapValues ) {
                 ListView values = ContentView.FindViewById<ListView>( Resource.Id.value_list );
                 values.Divider = new ColorDrawable( AppPalette.ViewListDivider );
                 values.DividerHeight = AppPalette.ListViewDividerHeight;
                 values.Focusable = isValueEditable;
                 mValueListAdapter = new ValueAdapter( templateAttr.GetStyleMapValues(),av.Value );
                 values.Adapter = mValueListAdapter;
                 values.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>( OnValueClicked );
            } else {
                 mValue = ContentView.FindViewById<EditText>( Resource.Id.value );
                 mValue.SetTextColor( AppPalette.ViewText );
                 mValue.Focusable = isValueEditable;
                 mValue.SetSingleLine( true );
                 mValue.ImeOptions = ImeAction.Done;
                 mValue.Text = av.Value;
            }
            View okButton = ContentView.FindViewById<Button>( Resource.Id.ok_btn );
            okButton.SetBackgroundColor( AppPalette.ButtonBackground );
            okButton.Click += new EventHandler( OnOK );

            View cancelButton = ContentView.FindViewById<Button>( Resource.Id.cancel_btn );
            cancelButton.SetBackgroundColor( AppPalette.ButtonBackground );
            // For a new attribute whose template requires input, Cancel is hidden. Delete is also
            // hidden for new attributes, so OK is the only button left to finish.
            cancelButton.Visibility = ( isValueInputRequired && isNewAttr ) ?  ViewStates.Invisible : ViewStates.Visible;
            cancelButton.Click += new EventHandler( OnCancel );

            View deleteButton = ContentView.FindViewById<Button>( Resource.Id.delete_btn );
            deleteButton.SetBackgroundColor( AppPalette.ButtonBackground );
            // Delete appears only for an existing row of a non-template attribute, so OnDelete
            // always works on a real mIdx.
            deleteButton.Visibility =( isNewAttr || isTemplatedAttr ) ? ViewStates.Invisible : ViewStates.Visible;
            deleteButton.Click += new EventHandler( OnDelete );

            UsageTracker.ReportPageView( "FeatureEditAttributeView" );

            if ( isNewAttr ) {
                 UsageTracker.ReportFeatureAddAttribute();
            }
       }

       /// <summary>
       /// Only moves the checkmark; the value is read at OK time. NotifyDataSetChanged makes
       /// GetView redraw every visible row's Checked state.
       /// </summary>
       private void OnValueClicked( object aSender,AdapterView.ItemClickEventArgs aArgs ) {
            mValueListAdapter.SetSelRow( aArgs.Position );
            mValueListAdapter.NotifyDataSetChanged();
       }

       private void OnOK( object aSender,EventArgs aArgs ) {
            Validate();
       }

       /// <summary>
       /// Every failure path calls this with false, and it does nothing then, so the popup stays
       /// open for correction. On success the name comes from the text field, the row is written at
       /// mIdx, and only then is the owning view told which flow finished.
       /// </summary>
       private void OnValidateComplete( bool aIsValid ) {
            if ( aIsValid ) {
                 ShowKeyboard( false );

                 exc.Assert( mValueListAdapter != null || mValue != null );
                 string val = ( mValueListAdapter != null ) ? mValueListAdapter.GetSelValue() : mValue.Text;
                 AttrValue av = new AttrValue( mName.Text,val );
                 mFeatureEditView.SetAttrVal( av,mIdx );

                 // Plain edits report through EditAttributeComplete. Required-name popups instead
                 // hand their name list and index back to the owning view.
                 if ( mRequiredAttrNames == null ) {
                      mFeatureEditView.EditAttributeComplete( true );
                 } else {
                      mFeatureEditView.GetRequiredTemplateAttributeValueComplete( mRequiredAttrNames,mRequiredAttrNameIdx );
                 }
                 Dismiss();
            }
       }

       private void OnCancel( object aSender,EventArgs aArgs ) {
            ShowKeyboard( false );
            mFeatureEditView.EditAttributeComplete( false );
            Dismiss();
       }

       private void OnDelete( object aSender,EventArgs aArgs ) {
	        MessageDialog dlg = new MessageDialog( "",Localization.GetString( "delete_selected_attribute" ),MessageDialog.Type.YesNo,false,0,OnDeleteAttributeConfirm );
            dlg.Show();
	   }

       /// <summary>
       /// Only Yes deletes; any other answer leaves the popup open with the row intact. Completion
       /// is reported with true, as after a save, unlike Cancel's false.
       /// </summary>
       private void	OnDeleteAttributeConfirm( MessageDialog.ReturnCode aCode,int aInstance ) {
            if ( aCode==MessageDialog.ReturnCode.Yes ) {
                 mFeatureEditView.DeleteAttrVal( mIdx );
                 mFeatureEditView.EditAttributeComplete( true );
                 Dismiss();
            }
       }

       /// <summary>
       /// Checks run in order and stop at the first failure: an empty name, then a constant
       /// template value, then a typed value that does not fit the template's data type. The
       /// template is looked up by the name now in the field. For an untemplated feature or an
       /// unmatched name, only the empty-name check applies.
       /// </summary>
       private void Validate() {
            if ( String.IsNullOrEmpty( mName.Text ) ) {
	             MessageDialog dlg = new MessageDialog( Localization.GetString( "core_title_error" ),Localization.GetString( "enter_attribute_name" ),MessageDialog.Type.OK,false,0,null );
                 dlg.Show();
                 OnValidateComplete( false );
	             return;
            }

            FeatureTemplateMap.Attribute attr = GetTemplateAttribute();
            if ( attr != null ) {
                 // For a template attribute whose value is constant, OK always ends here, before
                 // any value check, so such an attribute cannot be saved through OK.
                 if ( !attr.mValueEditable ) {
              	       MessageDialog dlg = new MessageDialog( Localization.GetString( "core_title_error" ),Localization.GetString( "cannot_edit_constant_tmpl_attr" ),MessageDialog.Type.OK,false,0,null );
	                   dlg.Show();
                       OnValidateComplete( false );
	                   return;
                 }

                 // List-picked values come from the template's own choices, so only free text is
                 // checked against mDataType and the required flag.
                 if ( !mUsingAllowedValues && !mUsingStyleMapValues && !IsAttrValueValid( mValue.Text,attr.mDataType,attr.mValueInputRequired ) ) {
                      string errStr = String.Format( Localization.GetString( "fmt_invalid_tmpl_attr_type" ),mValue.Text,AttributeDataTypeToUiString( attr.mDataType ) );
	                  // Returns without calling OnValidateComplete right away.
	                  // OnInvalidTemplateAttributeConfirm calls it with false once the dialog is
	                  // acknowledged, which leaves the popup open.
	                  MessageDialog dlg = new MessageDialog( Localization.GetString( "core_title_error" ),errStr,MessageDialog.Type.OK,false,0,OnInvalidTemplateAttributeConfirm );
	                  dlg.Show();
	                  return;
                 }
            }
            OnValidateComplete( true );
       }

        private void OnInvalidTemplateAttributeConfirm( MessageDialog.ReturnCode aCode,int aInstance ) {
            if ( aCode == MessageDialog.ReturnCode.OK ) {
             	 OnValidateComplete( false );
            }
        }

       /// <summary>
       /// Same case-insensitive match as in Initialize, but against the name currently in the text
       /// field. Returns null when the feature is untemplated, has no template, or no attribute
       /// matches.
       /// </summary>
       private FeatureTemplateMap.Attribute GetTemplateAttribute() {
            if ( mFeatureEditView.IsTemplatedFeature() ) {
                 Template tmpl = mFeatureEditView.GetTemplate();
                 if ( tmpl != null ) {
                      foreach ( FeatureTemplateMap.Attribute attr in tmpl.mFeatureAttributes ) {
                           if ( String.Compare( attr.mName,mName.Text,true ) == 0 ) {
                                return attr;
                           }
                      }
                 }
            }
            return null;
       }

       /// <summary>
       /// Hiding goes through mName's window token, which belongs to this popup's window whichever
       /// field holds focus.
       /// </summary>
       private void ShowKeyboard( bool aShow ) {
            if ( aShow ) {
                 InputMethodManager manager = (InputMethodManager) MainActivity.Instance.GetSystemService( Context.InputMethodService );
                 manager.ShowSoftInput( mName,ShowFlags.Forced );
                 manager.ToggleSoftInput( ShowFlags.Forced,HideSoftInputFlags.ImplicitOnly );
            } else {
		         InputMethodManager manager = (InputMethodManager) MainActivity.Instance.GetSystemService( Context.InputMethodService );
		         manager.HideSoftInputFromWindow( mName.WindowToken,HideSoftInputFlags.None );
            }
       }

        /// <summary>
        /// Row payload for ValueAdapter: one selectable value string.
        /// </summary>
        private struct ItemData {
            public string	mValue;

            public ItemData( string aValue ) {
                mValue = aValue;
            }
        }

        /// <summary>
        /// Single-selection list adapter: mSelRow is the one checked row, drawn by GetView and read
        /// by GetSelValue.
        /// </summary>
        private class ValueAdapter : BaseAdapter<ItemData> {
		    private List<ItemData> mItems;
            private int mSelRow;

            /// <summary>
            /// Copies the choices in order and preselects the first one equal to aSelValue, using
            /// exact, case-sensitive comparison. With no match, row 0 stays selected. For choices
            /// A, B, C and value "B", row 1 is checked; for value "b", row 0 is checked.
            /// </summary>
            public ValueAdapter( StringList aAllowedValues,string aSelValue ) {
                mItems = new List<ItemData>();
                foreach ( string val in aAllowedValues ) {
                     mItems.Add( new ItemData( val ) );
                }
                mSelRow = 0;
                for ( int i=0;i<mItems.Count;i++ ) {
                     if ( aSelValue == mItems[i].mValue ) {
                          mSelRow = i;
                          break;
                     }
                }
            }

            public void SetSelRow( int aSel ) {
                mSelRow = aSel;
            }

            public string GetSelValue() {
                return mItems[mSelRow].mValue;
            }

			public override long GetItemId( int aPosition ) {
				return aPosition;
			}

            public override int Count {
				get { return mItems.Count; }
            }

            /// <summary>
            /// Reuses aConvertView when the list recycles a row and inflates only when there is
            /// none. Text and check state are set on every call, so a recycled row never keeps
            /// another row's values.
            /// </summary>
            public override View GetView( int aPosition,View aConvertView,ViewGroup aParent ) {
	            ItemData item = mItems[aPosition];

	            View view = aConvertView;
                if ( view == null ) {
                     LayoutInflater layoutInflater = (LayoutInflater)MainActivity.Instance.GetSystemService( Context.LayoutInflaterService );
                     exc.Assert( layoutInflater != null );
                     view = layoutInflater.Inflate( Resource.Layout.checked_list_item,null );
                }

	            CheckedTextView tv = view.FindViewById<CheckedTextView>( Resource.Id.text1 );
                tv.SetBackgroundColor( AppPalette.ViewBackground );
                tv.SetTextColor( AppPalette.ViewListEnabledText );
	            tv.Text = item.mValue;
	            tv.Checked = ( aPosition == mSelRow );

	            return view;
            }

		    public override ItemData this[int aPosition] {
			    get { return mItems[aPosition]; }
            }
       }
    }
}
