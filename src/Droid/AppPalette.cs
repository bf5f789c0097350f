/*
 * Holds the app's fixed colors and sizes for Android views, grouped into toolbar, toolbar buttons,
 * overlays, and two parallel sets for plain views and popups (backgrounds, headers, list items,
 * text states, dividers, menu text sizes). Each value sits in a private static field that is set
 * once when the class is first used. Each value is exposed through a get-only static property, so
 * callers can read the palette but cannot change it through this class. Colors built with
 * Color.Rgb are fully opaque. The exceptions are the overlay, built with Color.Argb and a partial
 * alpha, and the button background, which is Color.Transparent.
 */
using Android.Graphics;

namespace WelvaZo.Droid
{
    public static class AppPalette
    {
        //// TOOLBAR STYLES ///////////////////
        private static Color smBarBackground = Color.Rgb(212, 212, 212);
        /// <summary>
        /// Light gray toolbar background, 212 in each channel.
        /// </summary>
        public static Color ToolBarBackground
        {
            get { return smBarBackground; }
        }

        //// VIEW STYLES /////////////////////
        private static Color smViewOverlayBackground = Color.Argb(128, 190, 190, 190);
        /// <summary>
        /// Color.Argb takes alpha first, so this is gray 190 at alpha 128 out of 255. That makes it
        /// about half see-through, so whatever lies under the overlay stays visible.
        /// </summary>
        public static Color ViewOverlayBackground
        {
            get { return smViewOverlayBackground; }
        }

        //// TOOL BAR STYLES //////////////////
        private static Color smBarTextColor = Color.Rgb(0, 0, 0);
        /// <summary>
        /// Black toolbar text, paired with ToolBarTextColorDisabled below, which is the mid gray
        /// 128.
        /// </summary>
        public static Color ToolBarTextColor
        {
            get { return smBarTextColor;  }
        }

        private static Color smBarTextColorDisabled = Color.Rgb(128, 128, 128);
        public static Color ToolBarTextColorDisabled
        {
            get { return smBarTextColorDisabled; }
        }

        //// BUTTON (ON TOOLBAR) STYLES ////////
        private static Color smButtonTintEnabled = Color.Rgb(0, 0, 0);
        /// <summary>
        /// Toolbar button tints have three states: enabled is black, disabled is mid gray 128, and
        /// hot is pure red. Only the properties below expose them.
        /// </summary>
        private static Color smButtonTintDisabled = Color.Rgb(128, 128, 128);
        private static Color smButtonTintHot = Color.Rgb(255, 0, 0);
        /// <summary>
        /// Returns Color.Transparent directly rather than a stored field, so a view given this
        /// background shows whatever lies behind it.
        /// </summary>
        public static Color ButtonBackground
        {
            get { return Color.Transparent; }
        }
        public static Color ButtonTintEnabled
        {
            get { return smButtonTintEnabled; }
        }
        public static Color ButtonTintDisabled
        {
            get { return smButtonTintDisabled; }
        }
        public static Color ButtonTintHot
        {
            get { return smButtonTintHot;  }
        }

        //// POPUPS/MENUS/LISTS/LIST ITEMS ////
        private static Color smViewBackground = Color.Rgb(255, 255, 255);
        /// <summary>
        /// The View* group uses a white background and white list items, black text, and header and
        /// list-header rows at gray 200.
        /// </summary>
        public static Color ViewBackground
        {
            get { return smViewBackground; }
        }
        private static Color smViewText = Color.Rgb(0, 0, 0);
        public static Color ViewText
        {
            get { return smViewText; }
        }

        private static Color smViewHeaderBackground = Color.Rgb(200, 200, 200);
        public static Color ViewHeaderBackground
        {
            get { return smViewHeaderBackground;  }
        }
        private static Color smViewHeaderText = Color.Rgb(0, 0, 0);
        public static Color ViewHeaderText
        {
            get { return smViewHeaderText; }
        }

        private static Color smViewListHeaderBackground = Color.Rgb(200, 200, 200);
        public static Color ViewListHeaderBackground
        {
            get { return smViewListHeaderBackground; }
        }
        private static Color smViewListHeaderText = Color.Rgb(0, 0, 0);
        public static Color ViewListHeaderText
        {
            get { return smViewListHeaderText; }
        }

        private static Color smViewListItem = Color.Rgb(255, 255, 255);
        public static Color ViewListItem
        {
            get { return smViewListItem; }
        }
        /// <summary>
        /// Selected list items use gray 204, the same value as ViewListDivider, so a selected row
        /// and the divider lines share one shade.
        /// </summary>
        private static Color smViewListItemSelected = Color.Rgb(204, 204, 204);
        public static Color ViewListItemSelected
        {
            get
            {
                return smViewListItemSelected;
            }
        }
        private static Color smViewListEnabledText = Color.Rgb(0, 0, 0);
        public static Color ViewListEnabledText
        {
            get { return smViewListEnabledText; }
        }
        private static Color smViewListDisabledText = Color.Rgb(128, 128, 128);
        public static Color ViewListDisabledText
        {
            get { return smViewListDisabledText; }
        }
        /// <summary>
        /// Highlighted text is pure red and link text is pure blue, the same as their Popup*
        /// counterparts.
        /// </summary>
        private static Color smViewListHighlightedText = Color.Rgb(255, 0, 0);
        public static Color ViewListHighlightedText
        {
            get { return smViewListHighlightedText; }
        }
        private static Color smViewListLinkText = Color.Rgb(0, 0, 255);
        public static Color ViewListLinkText
        {
            get { return smViewListLinkText; }
        }
        private static Color smViewListDivider = Color.Rgb(204, 204, 204);
        public static Color ViewListDivider
        {
            get { return smViewListDivider; }
        }
        /// <summary>
        /// The only integer in the palette rather than a Color; its unit is whatever the code that
        /// applies the divider height uses.
        /// </summary>
        private static int smListViewDividerHeight = 2;
        public static int ListViewDividerHeight
        {
            get { return smListViewDividerHeight; }
        }

        /// <summary>
        /// The Popup* group mirrors the View* group, but its background and list items are light
        /// gray 240. Its headers are darker at gray 180, so they stand apart from the popup body.
        /// </summary>
        private static Color smPopupBackground = Color.Rgb(240, 240, 240);
        public static Color PopupBackground
        {
            get { return smPopupBackground; }
        }
        private static Color smPopupText = Color.Rgb(0, 0, 0);
        public static Color PopupText
        {
            get { return smPopupText; }
        }

        private static Color smPopupHeaderBackground = Color.Rgb(180, 180, 180);
        public static Color PopupHeaderBackground
        {
            get { return smPopupHeaderBackground; }
        }
        private static Color smPopupHeaderText = Color.Rgb(0, 0, 0);
        public static Color PopupHeaderText
        {
            get { return smPopupHeaderText; }
        }

        private static Color smPopupListHeaderBackground = Color.Rgb(180, 180, 180);
        public static Color PopupListHeaderBackground
        {
            get { return smPopupListHeaderBackground; }
        }
        private static Color smPopupListHeaderText = Color.Rgb(0, 0, 0);
        public static Color PopupListHeaderText
        {
            get { return smPopupListHeaderText; }
        }

        private static Color smPopupListItem = Color.Rgb(240, 240, 240);
        public static Color PopupListItem
        {
            get { return smPopupListItem; }
        }
        /// <summary>
        /// Uses the same gray 204 as the View* selection, so a selected row looks the same in
        /// popups and in plain views.
        /// </summary>
        private static Color smPopupListItemSelected = Color.Rgb(204, 204, 204);
        public static Color PopupListItemSelected
        {
            get
            {
                return smPopupListItemSelected;
            }
        }
        private static Color smPopupListEnabledText = Color.Rgb(0, 0, 0);
        public static Color PopupListEnabledText
        {
            get { return smPopupListEnabledText; }
        }
        private static Color smPopupListDisabledText = Color.Rgb(128, 128, 128);
        public static Color PopupListDisabledText
        {
            get { return smPopupListDisabledText; }
        }
        private static Color smPopupListHighlightedText = Color.Rgb(255, 0, 0);
        public static Color PopupListHighlightedText
        {
            get { return smPopupListHighlightedText; }
        }
        private static Color smPopupListLinkText = Color.Rgb(0, 0, 255);
        public static Color PopupListLinkText
        {
            get { return smPopupListLinkText; }
        }
        private static Color smPopupListDivider = Color.Rgb(204, 204, 204);
        public static Color PopupListDivider
        {
            get { return smPopupListDivider; }
        }


        /// <summary>
        /// Menu popup text sizes are floats; the detail size of 6 is smaller than the label size of
        /// 8.
        /// </summary>
        private static float smMenuPopupLabelTextSizePt = 8.0f;
        public static float MenuPopupLabelTextSizePt
        {
            get { return smMenuPopupLabelTextSizePt; }
        }

        private static float smMenuPopupDetailTextSizePt = 6.0f;
        public static float MenuPopupDetailTextSizePt
        {
            get { return smMenuPopupDetailTextSizePt; }
        }
    }
}
