namespace WelvaZo.Core
{
    /// <summary>
    /// The SearchController class manages searching for features in the Map.
    /// Features can be selected through SelectFeatures, and tapping on a selected feature
    /// shows its edit dialog.
    /// Changing controllers automatically empties the search results, so if you want to keep them
    /// regardless of more recent selections, make sure to store these somewhere in your own code.
    /// </summary>
    public class SearchController : Controller
    {
        public SearchController()
        {
            mSelectedFeatures = new FeatureList();
        }

        /// <summary>
        /// Select the given set of features, unselecting any features already selected
        /// through this controller.
        /// </summary>
        /// <param name="aFeatures">List of features to add</param>
        public void SelectFeatures(FeatureList aFeatures)
        {
            // Clearing the old selection first means features that are not in the new list lose
            // their selected flag.
            UnselectFeatures();

            // re-allocate the size of mSelectedFeatures to
            // hold all the features to be found
            mSelectedFeatures.Capacity = aFeatures.Count;

            // mark the features as selected and store them
            foreach (Feature aFeat in aFeatures)
            {
                // Features already marked deleted are skipped, so they are never selected or
                // counted.
                if (!aFeat.IsDeleted())
                {
                    aFeat.SetSelected(true);
                    mSelectedFeatures.Add(aFeat);
                }
            }
        }

        /// <summary>
        /// Unselect any features selected through this controller
        /// </summary>
        public void UnselectFeatures()
        {
            // Only features selected through this controller are unselected; selections made
            // elsewhere are left alone.
            foreach (Feature aFeat in mSelectedFeatures)
            {
                aFeat.SetSelected(false);
            }

            mSelectedFeatures.Clear();
        }

        /// <summary>
        /// Get the number of features currently selected
        /// </summary>
        /// <returns>the number of features selected</returns>
        public int GetNumSelectedFeatures()
        {
            return mSelectedFeatures.Count;
        }

        /// <summary>
        /// Delete the selected features
        /// </summary>
        public void DeleteSelectedFeatures()
        {
            // Deleted features are not unselected first; the list is simply cleared afterwards.
            foreach (Feature aFeat in mSelectedFeatures)
            {
                // mark as deleted
                aFeat.SetDeleted(true, true);
            }

            // The list is cleared so the deleted features are not unselected or deleted a second
            // time.
            mSelectedFeatures.Clear();
        }

        /// <summary>
        /// Called when this controller is attached to the Map in use, clears
        /// any selected features.
        /// </summary>
        public override void Activate()
        {
            // Clear only empties the list. It does not call SetSelected(false), so the features
            // keep their selected flag.
            mSelectedFeatures.Clear();

            base.Activate();
        }

        /// <summary>
        /// Called when this controller is detached from the Map, clears
        /// any selected features.
        /// </summary>
        public override void Deactivate()
        {
            // Unlike Activate, the features are unselected before the list is emptied.
            UnselectFeatures();

            base.Deactivate();
        }

        /// <summary>
        /// Called if user taps once on map, this is normally used to select or draw a
        /// feature by setting it as selected or dragging it to a new location.  Override
        /// the method to handle this event based on the controller's use.  Note that this
        /// coordinate is in viewport coordinates, you may need to convert to world
        /// coordinates and to feature coordinates for making changes to features
        /// through the Map's CoordinateMapper.
        /// </summary>
        /// <param name="aScreenPos">The screen x/y coordinates in pixels of the
        /// center of the clicked area.  Generally a coordinate will be provided for the
        /// center of a rectangle slightly larger than the exact number of pixels
        /// clicked on.</param>
        public override void OnSingleTap(Point2Di aScreenPos)
        {
            // show the edit dialog for the nearest feature if it is selected
            Feature aFeat = Map.Instance.GetNearestFeature(aScreenPos, true);
            // Tapping a feature that is not selected does nothing, so the edit dialog opens only
            // for search results.
            if (aFeat != null && aFeat.IsSelected())
                Map.Instance.ShowFeatureEditDlg(aFeat, null);
        }

        /// <summary>
        /// Called if user double-taps on map, this is normally used to complete a selection or
        /// drawing a feature.  Override the method to handle this event based on the
        /// controller's use.  Note that this
        /// coordinate is in viewport coordinates, you may need to convert to world
        /// coordinates and to feature coordinates for making changes to features
        /// through the Map's CoordinateMapper.
        /// </summary>
        /// <param name="aScreenPos">The screen x/y coordinates in pixels of the
        /// center of the clicked area.  Generally a coordinate will be provided for the
        /// center of a rectangle slightly larger than the exact number of pixels
        /// clicked on.</param>
        public override void OnDoubleTap(Point2Di aScreenPos)
        {
        }

        /// <summary>
        /// Called automatically after views on the map have been rendered (or generally after the map
        /// has been drawn completely).  Override this method to draw additional user-specific
        /// indicators on the map with the supplied IGraphicsContext.  Typically this method is
        /// used to draw feedback
        /// on a selection rectangle, or to draw dragging feedback on a feature.  This method is
        /// fairly low-level, but the UI system can be used to simplify drawing operations.  Remember that
        /// the view will not update to match drawing sizes or position until the map
        /// is refreshed again.
        /// </summary>
        /// <param name="aGC">The IGraphicsContext which is used to draw</param>
        public override void PostDraw(IGraphicsContext aGC)
        {
        }

        /**********************************
         * Private Fields and Enumerations
         **********************************/

        /// <summary>
        /// The list of selected features
        /// </summary>
        FeatureList mSelectedFeatures;
    }
}
