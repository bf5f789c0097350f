#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using static WelvaZo.Core.UIFactory;

using StringPair = System.Collections.Generic.KeyValuePair<string, string>;

#endregion

namespace WelvaZo.Core
{
  /************************************************************************/
  /*  Class Declaration Section
  /************************************************************************/

  /// <summary>
  /// This class is used to iteratively place labels on the screen such
  /// that they don't overlap.  The map is broken into a set of rectangular
  /// regions and labels are place in these regions starting with high
  /// priority ones.
  /// </summary>
  public class LabelPlacer
  {
    /// <summary>
    /// This enumeration defines the possible placements for a label in
    /// relation to an anchor point.
    /// </summary>
    private enum LabelPlacement
    {
      Auto = 0,
      Center,
      TopRight,
      Right,
      BottomRight,
      Bottom,
      BottomLeft,
      Left,
      TopLeft,
      Top,
      RightBaseline,
      CenterBaseline,
      LeftBaseline,
      NumPlacements,
      Edge = 100,
    }

    public struct AvoidanceRect
    {
      public RotatedRectangle2Dd mBoundingBox;
      public bool mIsRectangular;

      #region Public Member Functions

      /// <summary>
      /// Nominal constructor.  
      /// </summary>
      /// <param name="aRect">The bounding box of the rectangle.</param>
      /// <param name="aIsRectangular">Signals whether the rect is axis aligned.</param>        
      public AvoidanceRect(RotatedRectangle2Dd aRect, bool aIsRectangular)
      {
        mBoundingBox = new RotatedRectangle2Dd(aRect);
        mIsRectangular = aIsRectangular;
      }
      #endregion
    }
    public class AvoidanceRectList : ListEx<AvoidanceRect>
    {
      #region Public Member Functions

      /// <summary>
      /// Default constructor.
      /// </summary>        
      public AvoidanceRectList()
      {
      }
      /// <summary>
      /// Constructor.  
      /// </summary>
      /// <param name="aCapacity">Number of members to pre-allocate for.</param>                
      public AvoidanceRectList(int aCapacity)
        : base(aCapacity)
      {
      }
      #endregion
    }
    private class Label
    {
      public string mText;
      public string mTextMultiLine;          // Multi-line text
      public Size2Dd mTextSize;              // Size of text line in pixels
      public ushort mPriority;               // Primary criteria for determining whether or not to place label with min priority being placed first.
      public Point2Dd mOrigin;               // Anchor point for label on screen.
      public RotatedRectangle2Dd mBoundingBox;      // Points defining the outline of text in pixels.
      public int mAngle;                     // Angle to draw text at in tenths of a degree.
      public bool mIsRectangular;            // Signals whether the rect is axis aligned.
      public LabelPlacement mPlacement;      // Placement relative to anchor point.
      public Font mFont;                     // Labeling font.

      #region Public Member Functions

      /// <summary>
      /// Default constructor.  
      /// </summary>
      public Label()
      {
        mText = "";
        mTextMultiLine = "";
        mTextSize = new Size2Dd();
        mPriority = 0;
        mOrigin = new Point2Dd();
        mBoundingBox = new RotatedRectangle2Dd();
        mAngle = 0;
        mIsRectangular = true;
        mPlacement = LabelPlacement.Auto;
        mFont = new UIFactory.Font();
      }
      public Label(Label aOther)
      {
        mText = aOther.mText;
        mTextMultiLine = aOther.mTextMultiLine;
        mTextSize = new Size2Dd(aOther.mTextSize);
        mPriority = aOther.mPriority;
        mOrigin = new Point2Dd(aOther.mOrigin);
        mBoundingBox = new RotatedRectangle2Dd(aOther.mBoundingBox);
        mAngle = aOther.mAngle;
        mIsRectangular = aOther.mIsRectangular;
        mPlacement = aOther.mPlacement;
        mFont = new UIFactory.Font(aOther.mFont);
      }

      #endregion
    }

    private class LabelList : System.Collections.Generic.LinkedList<Label>
    {
      public LabelList()
      {
      }

      public Label GetAt(int aIdx)
      {
        if (aIdx >= 0 && aIdx < this.Count)
        {
          int idx = 0;
          foreach (Label a in this)
          {
            if (idx == aIdx)
            {
              return a;
            }
            ++idx;
          }
        }

        exc.Assert(false);
        return null;
      }
    }

    private class Region
    {
      public Rectangle2Dd mBoundingBox;      // Bounds of the region in pixels.
      public LabelList mLabels;          // List of placed labels in priority order.

      #region Public Member Functions

      /// <summary>
      /// Default constructor.  
      /// </summary>
      public Region()
      {
        mBoundingBox = new Rectangle2Dd();
        mLabels = new LabelList();
      }

      #endregion
    }

    private class RegionList : ListEx<Region>
    {
      #region Public Member Functions

      /// <summary>
      /// Default constructor.
      /// </summary>        
      public RegionList()
      {
      }
      /// <summary>
      /// Constructor.  
      /// </summary>
      /// <param name="aCapacity">Number of members to pre-allocate for.</param>                
      public RegionList(int aCapacity) : base(aCapacity) { }
      #endregion
    }
    /************************************************************************/
    /*                      Private Constant Section
    /************************************************************************/
    private const int MaxPlaceAttemptCount = 10000; // When do we stop trying to place labels?

    private const int RegionSizePix = 200; // Size in pixels of each label region.


    private const int DegTenths_0 = 0;           // 0    deg
    private const int DegTenths_90 = 900;        // 90   deg
    private const int DegTenths_180 = 1800;      // 180  deg
    private const int DegTenths_270 = 2700;      // 270  deg
    private const int DegTenths_360 = 3600;      // 360  deg
    private const int DegTenths_Delta = 30;      // 30   deg

    /************************************************************************/
    /*                      Private Member Section
    /************************************************************************/
    private RegionList mRegions;           // Regions laid out on screen in order.
    private int mRegionSizeX;              // Size in x of each region.
    private int mRegionSizeY;              // Size in y of each region.
    private int mRegionLenSquared;         // Ideal distance between points in pixels.
    private Rectangle2Di mScreenRect;      // Rectangle representing dimensions of the screen in pixels.
    private Rectangle2Dd mScreenRectFloat; // Area available for labels - usually just the shrunk mScreenRect.
    private uint mPlaceAttemptCount;       // Number of label place attempts so far (don't wanna try forever).
    private double mLabelPad;              // How much padding around the text string.
    private AvoidanceRectList mAvoidanceRectList; // List of rects to avoid overlapping.

    /************************************************************************/
    /*                      Construction/Initialization() Section
    /************************************************************************/

    /// <summary>
    /// Constructor.  Lays out a set of label regions over the whole screen
    /// in the order from top to bottom, left to right  The constructor automatically
    /// determines how many regions to create so that in general the label regions
    /// are about RegionSizePix x RegionSizePix pixels in size.
    /// </summary>
    public LabelPlacer()
    {
      mPlaceAttemptCount = 0;
      mLabelPad = 2.0;

      // The viewport bounds are normalized before they are rounded out to whole pixels. The floor
      // and ceiling calls widen the integer rect so it never falls inside the fractional viewport.
      mScreenRectFloat = Map.CoordinateMapper.GetViewportBounds();
      mScreenRectFloat.Normalize();

      mScreenRect = new Rectangle2Di((int) Math.Floor(mScreenRectFloat.Left),
                                     (int) Math.Ceiling(mScreenRectFloat.Top),
                                     (int) Math.Ceiling(mScreenRectFloat.Right),
                                     (int) Math.Floor(mScreenRectFloat.Bottom));
      // Integer division plus one gives at least one region per axis, so a screen under 200 pixels
      // still gets a single region. For example a 1080 x 1920 screen gives 6 x 10 regions.
      int numRegionsX = mScreenRect.Width() / RegionSizePix + 1;
      int numRegionsY = mScreenRect.Height() / RegionSizePix + 1;

      // Find actual region size by dividing screen size by num regions in each dimension

      mRegionSizeX = mScreenRect.Width() / numRegionsX;
      // Integer division leaves a remainder that is not covered here. The last row and column are
      // widened below to absorb it, so a 1080-wide screen gets regions 180 wide.
      mRegionSizeY = mScreenRect.Height() / numRegionsY;
      // This is the squared diagonal of one region. For 180 x 192 regions it is 32400 + 36864 =
      // 69264. PlaceLabel compares squared anchor distances against fractions of it to demote
      // near-duplicate labels.
      mRegionLenSquared = mRegionSizeX * mRegionSizeX + mRegionSizeY * mRegionSizeY;

      exc.Assert(numRegionsX > 0);
      exc.Assert(numRegionsY > 0);

      // Now lay out region rectangles over the screen in order from top to bottom, left to right

      mRegions = new RegionList(numRegionsX * numRegionsY);

      // Regions are added row by row. GetLabelRegion returns the first region containing a point,
      // so a point on a shared edge goes to the earlier region in this order.
      for (int regY = 0; regY < numRegionsY; ++regY)
      {
        for (int regX = 0; regX < numRegionsX; ++regX)
        {
          Region newRegion = new Region();

          newRegion.mBoundingBox.Left = mScreenRect.Left + regX * mRegionSizeX;
          newRegion.mBoundingBox.Top = mScreenRect.Top + regY * mRegionSizeY;
          newRegion.mBoundingBox.Right = newRegion.mBoundingBox.Left + mRegionSizeX;
          newRegion.mBoundingBox.Bottom = newRegion.mBoundingBox.Top + mRegionSizeY;

          // The last region in each row and column is stretched to the screen edge so the
          // integer-division remainder still belongs to some region. Otherwise GetLabelRegion
          // would return null for anchors in that strip.
          if ((regX + 1) == numRegionsX)
          {  // Make sure rightmost regions always extend to right/bottom edge
            newRegion.mBoundingBox.Right = mScreenRect.Right;
          }
          if ((regY + 1) == numRegionsY)
          {
            newRegion.mBoundingBox.Bottom = mScreenRect.Bottom;
          }

          newRegion.mBoundingBox.Normalize();

          // Add the created region to the region list.

          mRegions.Add(newRegion);
        }
      }

      mAvoidanceRectList = new AvoidanceRectList();
    }

    /// <summary>
    /// Set the list of rectangles to avoid overlapping.  Note that this isn't
    /// the same as all of the rectangles calculated in previous rounds of 
    /// label placement - only those from the last region - the function
    /// GetPlacedLabelRects can get all placed ones.  This call would happen
    /// in between regions if modifying the labeling sequence.
    /// </summary>
    /// <param name="aRectList">List of rects to avoid overlapping.</param>
    public void SetAvoidanceRectList(AvoidanceRectList aRectList)
    {
      mAvoidanceRectList = aRectList;
    }

    /************************************************************************/
    /*                      General Member Section
    /************************************************************************/

    /// <summary>
    /// Attempt to label the passed Feature point.  May or may not be placed
    /// depending on whether there is another point nearby that overlaps it
    /// more important.
    /// </summary>
    /// <param name="aGC">Graphic context for font determination.</param>
    /// <param name="aPoint">Feature point object containing all relevant point information.</param>
    /// <param name="aScreenPoint">The point in screen coordinate space.</param>
    public void LabelPoint(IGraphicsContext aGC, FeaturePoint aPoint, Point2Di aScreenPoint)
    {
      // The counter is incremented before the test, so the attempt that brings it past
      // MaxPlaceAttemptCount is also rejected. It counts across points, lines and areas together
      // and is never reset on the same instance.
      if (++mPlaceAttemptCount > MaxPlaceAttemptCount)
      {
        return;
      }

      Point2Dd labelOrigin = new Point2Dd(aScreenPoint);

      string labelTxt = aPoint.GetLabel();

      if (string.IsNullOrEmpty(labelTxt))
      {
        // Do not label expected blank labels.
        return;
      }

      Region labelRegion = GetLabelRegion(labelOrigin);
      if (labelRegion == null)
      {
        return;
      }

      Font labelFont = aPoint.GetLabelFont();

      Label newLabel = new Label();
      newLabel.mOrigin = labelOrigin;
      newLabel.mText = labelTxt;
      newLabel.mPriority = aPoint.GetDrawPriority();
      newLabel.mAngle = DegTenths_0;

      // This keeps a reference to the anchor. The retry loop restores it because
      // SetupAndPlaceLabel gives copies their own offsets, and mOrigin must be the original anchor
      // before each new placement is tried.
      Point2Dd origOrigin = newLabel.mOrigin;
      bool bLabelFit = SetupAndPlaceLabel(aGC, labelFont, newLabel, labelRegion, LabelPlacement.Auto, aPoint.GetSymbol());
      // Label should be placed in NE unless in the corner of the region in which case
      // we try other labels in order of preference.
      if (!bLabelFit && newLabel.mPlacement == LabelPlacement.Auto)
      {
        // The fallback placements are tried in this order of preference. The first placement that
        // fits wins, so changing the order changes which side labels end up on.
        LabelPlacement[] placements = new LabelPlacement[] { 
                                                            LabelPlacement.BottomLeft, 
                                                            LabelPlacement.BottomRight, 
                                                            LabelPlacement.TopLeft, 
                                                            LabelPlacement.Left, 
                                                            LabelPlacement.TopRight, 
                                                            LabelPlacement.Right, 
                                                            LabelPlacement.Bottom, 
                                                            LabelPlacement.Top, 
                                                          };
        // Once 1000 attempts have been made, only one fallback placement is tried instead of
        // eight. This caps the work when a dense map has used up most of the attempt budget.
        if (mPlaceAttemptCount < 1000)
        {
          foreach (var placement in placements)
          {
            newLabel.mOrigin = origOrigin;
            bLabelFit = SetupAndPlaceLabel(aGC, labelFont, newLabel, labelRegion, placement, aPoint.GetSymbol());
            if (bLabelFit)
            {
              return;
            }
          }
        }
        else
        {
          newLabel.mOrigin = origOrigin;
          bLabelFit = SetupAndPlaceLabel(aGC, labelFont, newLabel, labelRegion, LabelPlacement.BottomLeft, aPoint.GetSymbol());
        }
      }

      return;
    }

    /// <summary>
    /// Attempt to place the passed line feature label.
    /// </summary>
    /// <param name="aGC">Graphic context for font determination.</param>
    /// <param name="aLine">The line feature being labeled.</param>
    /// <param name="aScreenPoints">A reference to the screen point list for aLine (needed to avoid duplicate effort).</param>
    public void LabelLine(IGraphicsContext aGC, FeatureLine aLine, PointList2Di aScreenPoints)
    {
      if (++mPlaceAttemptCount > MaxPlaceAttemptCount)
      {  // Only try this so many times and then bail out.
        return;
      }

      string labelTxt = aLine.GetLabel();

      // Do not label expected blank labels.
      if (string.IsNullOrEmpty(labelTxt))
      {
        return;
      }

      // Find the biggest gap in the displayed screen line going from left to right

      Point2Di biggestGapStart = new Point2Di();
      Point2Di biggestGapEnd = new Point2Di();

      if (!FindLineLabelStart(aScreenPoints, ref biggestGapStart, ref biggestGapEnd, aLine, mScreenRect))
      {
        return;
      }

      // The label is anchored at the midpoint of the longest visible, clipped segment of the line.
      Point2Dd labelOrigin = new Point2Dd((biggestGapStart.X + biggestGapEnd.X) / 2.0,
                                            (biggestGapStart.Y + biggestGapEnd.Y) / 2.0);

      Region labelRegion = GetLabelRegion(labelOrigin);
      if (labelRegion == null)
      {
        return;
      }

      // Create a new Label object and determine its screen dimensions

      Label newLabel = new Label();
      newLabel.mOrigin = labelOrigin;
      newLabel.mText = labelTxt;
      newLabel.mPriority = aLine.GetDrawPriority();
      newLabel.mAngle = DegTenths_0;

      int diffX = biggestGapEnd.X - biggestGapStart.X;
      // Screen Y grows downward, so the difference is taken as start minus end. This makes Atan2
      // give a conventional counter-clockwise angle.
      int diffY = biggestGapStart.Y - biggestGapEnd.Y; // Flip Y here to flip screen space

      if (diffX == 0)
      {
        newLabel.mAngle = DegTenths_90;
      }
      else if (diffY == 0)
      {
        newLabel.mAngle = DegTenths_0;
      }
      else
      {
        // Atan2 returns a value in (-pi, pi], which becomes -1799 to 1800 tenths. Negative values
        // are wrapped into [0, 3600) next.
        newLabel.mAngle = RadToDegTenths(Math.Atan2(diffY, diffX));
        // Keep the angle within [0, 360) degrees

        if (newLabel.mAngle < 0)
        {
          newLabel.mAngle += DegTenths_360;
        }

        // Make sure label is upright
        if (newLabel.mAngle > DegTenths_90 && newLabel.mAngle < DegTenths_270)
        {
          if (newLabel.mAngle > DegTenths_180)
          {
            newLabel.mAngle -= DegTenths_180;
          }
          else
          {
            newLabel.mAngle += DegTenths_180;
          }
        }
      }

      // Round to 30 degrees so that there are only a small # of possibilities
      newLabel.mAngle = (newLabel.mAngle + DegTenths_Delta / 2) / DegTenths_Delta;
      newLabel.mAngle *= DegTenths_Delta;
      newLabel.mAngle = newLabel.mAngle >= DegTenths_360 ? newLabel.mAngle - DegTenths_360 : newLabel.mAngle;

      Font labelFont = aLine.GetLabelFont();
      if (!GetFeatureFont(aGC, labelFont, newLabel))
      {
        return; // pass to next feature not our fault
      }

      // Determine the size and the bounding rectangle for the label which may be rotated
      int baselineOffset = 0;
      if (!GetTextExtent(aGC, newLabel.mText, ref newLabel.mTextSize, ref baselineOffset))
      {
        return; // pass to next feature not our fault
      }

      // padding padding padding
      // *0---------------------
      // | Label Text Label Text
      // --------------------*---
      // padding padding padding

      double dx1 = 0;
      double dy1 = 0;
      double dx2 = 0;
      double dy2 = 0;
      // The box spans half the text width plus padding on each side of the anchor and sits
      // entirely above it. Its height is the text height plus double padding, so the text sits on
      // top of the line.
      dx1 = -newLabel.mTextSize.Width / 2.0 - mLabelPad;
      dx2 = +newLabel.mTextSize.Width / 2.0 + mLabelPad;
      dy1 = -newLabel.mTextSize.Height - 2.0 * mLabelPad;
      dy2 = (0);

      // Make linework easier to read by increasing priority of labels
      // placed at 0, 90, or 270 degrees
      if (DegTenths_0 == newLabel.mAngle || DegTenths_90 == newLabel.mAngle || DegTenths_270 == newLabel.mAngle)
        newLabel.mPriority += 1;

      // The three right-angle cases build the box directly and keep mIsRectangular true. Every
      // other angle is rotated in the default branch and marked non-rectangular, which turns on
      // the full corner and edge tests in LabelCollision.
      switch (newLabel.mAngle)
      {
        case DegTenths_0: // 0 degrees
          newLabel.mBoundingBox.ll.X = newLabel.mOrigin.X + dx1;
          newLabel.mBoundingBox.ll.Y = newLabel.mOrigin.Y + dy2;
          newLabel.mBoundingBox.ul.X = newLabel.mOrigin.X + dx1;
          newLabel.mBoundingBox.ul.Y = newLabel.mOrigin.Y + dy1;
          newLabel.mBoundingBox.ur.X = newLabel.mOrigin.X + dx2;
          newLabel.mBoundingBox.ur.Y = newLabel.mOrigin.Y + dy1;
          newLabel.mBoundingBox.lr.X = newLabel.mOrigin.X + dx2;
          newLabel.mBoundingBox.lr.Y = newLabel.mOrigin.Y + dy2;
          // After the box is built, the origin is moved from the anchor to the top-left of the
          // text. That is the point TextOut draws from.
          newLabel.mOrigin.X -= (newLabel.mTextSize.Width / 2.0);
          newLabel.mOrigin.Y -= (newLabel.mTextSize.Height + mLabelPad);
          break;
        case DegTenths_90: // 90 degrees
          newLabel.mBoundingBox.ul.X = newLabel.mOrigin.X + dy1;
          newLabel.mBoundingBox.ul.Y = newLabel.mOrigin.Y + dx2;
          newLabel.mBoundingBox.ur.X = newLabel.mOrigin.X + dy1;
          newLabel.mBoundingBox.ur.Y = newLabel.mOrigin.Y + dx1;
          newLabel.mBoundingBox.lr.X = newLabel.mOrigin.X + dy2;
          newLabel.mBoundingBox.lr.Y = newLabel.mOrigin.Y + dx1;
          newLabel.mBoundingBox.ll.X = newLabel.mOrigin.X + dy2;
          newLabel.mBoundingBox.ll.Y = newLabel.mOrigin.Y + dx2;
          newLabel.mOrigin.Y += (newLabel.mTextSize.Width / 2.0);
          newLabel.mOrigin.X -= (newLabel.mTextSize.Height + mLabelPad);
          break;
        case DegTenths_270: // 270 degrees
          newLabel.mBoundingBox.lr.X = newLabel.mOrigin.X + dy2;
          newLabel.mBoundingBox.lr.Y = newLabel.mOrigin.Y + dx2;
          newLabel.mBoundingBox.ll.X = newLabel.mOrigin.X + dy2;
          newLabel.mBoundingBox.ll.Y = newLabel.mOrigin.Y + dx1;
          newLabel.mBoundingBox.ul.X = newLabel.mOrigin.X - dy1;
          newLabel.mBoundingBox.ul.Y = newLabel.mOrigin.Y + dx1;
          newLabel.mBoundingBox.ur.X = newLabel.mOrigin.X - dy1;
          newLabel.mBoundingBox.ur.Y = newLabel.mOrigin.Y + dx2;
          newLabel.mOrigin.Y -= (newLabel.mTextSize.Width / 2.0);
          newLabel.mOrigin.X += (newLabel.mTextSize.Height + mLabelPad);
          break;
        default:
          {
            double angleR = DegTenthsToRad(newLabel.mAngle);
            double x = 0, y = 0;
            newLabel.mIsRectangular = false;
            double sinr = Math.Sin(angleR);
            double cosr = Math.Cos(angleR);

            x = dx1;
            // Y is negated going into the rotation and again coming out. Rotate works in a Y-up
            // frame, while screen Y grows downward.
            y = -dy1;
            Transforms.Rotate(ref x, ref y, sinr, cosr);
            newLabel.mBoundingBox.ul.X = newLabel.mOrigin.X + x;
            newLabel.mBoundingBox.ul.Y = newLabel.mOrigin.Y - y;

            x = dx1;
            y = -dy2;
            Transforms.Rotate(ref x, ref y, sinr, cosr);
            newLabel.mBoundingBox.ll.X = newLabel.mOrigin.X + x;
            newLabel.mBoundingBox.ll.Y = newLabel.mOrigin.Y - y;

            x = dx2;
            y = -dy1;
            Transforms.Rotate(ref x, ref y, sinr, cosr);
            newLabel.mBoundingBox.ur.X = newLabel.mOrigin.X + x;
            newLabel.mBoundingBox.ur.Y = newLabel.mOrigin.Y - y;

            x = dx2;
            y = -dy2;
            Transforms.Rotate(ref x, ref y, sinr, cosr);
            newLabel.mBoundingBox.lr.X = newLabel.mOrigin.X + x;
            newLabel.mBoundingBox.lr.Y = newLabel.mOrigin.Y - y;

            // The draw origin is the top-left of the text, relative to the anchor, rotated by the
            // same angle as the box. This keeps the text inside its rotated bounding box.
            x = -newLabel.mTextSize.Width / 2.0;
            y = newLabel.mTextSize.Height + mLabelPad;
            Transforms.Rotate(ref x, ref y, sinr, cosr);
            newLabel.mOrigin.X += x;
            newLabel.mOrigin.Y -= y;
          }
          break;
      }

      // The label's own region comes from its midpoint. PlaceLabel still checks collisions against
      // every region, so a label hanging over a region edge is handled too.
      if (PlaceLabel(newLabel, labelRegion))
      {
        AddLabelToRegion(newLabel, labelRegion);
      }
    }

    /// <summary>
    /// Attempt to place the passed area feature label.
    /// </summary>
    /// <param name="aGC">Graphic context for font determination.</param>
    /// <param name="aArea">The area feature being labeled.</param>
    public void LabelArea(IGraphicsContext aGC, FeatureArea aArea)
    {
      if (++mPlaceAttemptCount > MaxPlaceAttemptCount)
      {
        return;
      }

      string labelTxt = aArea.GetLabel();

      // Do not label expected blank labels.
      if (string.IsNullOrEmpty(labelTxt))
      {
        return;
      }

      Point2Dd labelOrigin = new Point2Dd();

      // The true argument and the position contract belong to FeatureArea. On failure the area is
      // skipped without a label.
      if (!aArea.GetLabelPosition(ref labelOrigin, true))
      {
        return;
      }

      // Do not lay out areas that are not visible

      Map.CoordinateMapper.MapToViewport(ref labelOrigin);

      Region labelRegion = GetLabelRegion(labelOrigin);
      if (labelRegion == null)
      {
        return;
      }

      Font labelFont = aArea.GetLabelFont();

      Label newLabel = new Label();
      newLabel.mOrigin = labelOrigin;
      newLabel.mText = labelTxt;
      newLabel.mPriority = aArea.GetDrawPriority();
      newLabel.mAngle = DegTenths_0;

      // Area labels are always centred on their position and have no fallback placements.
      SetupAndPlaceLabel(aGC, labelFont, newLabel, labelRegion, LabelPlacement.Center);
    }

    /// <summary>
    /// Draw all placed (i.e. placed in all regions already) labels to
    /// the screen.
    /// </summary>
    /// <param name="aGC">Graphic context for labelling.</param>
    public void RenderLabels(IGraphicsContext aGC)
    {
      foreach (Region region in mRegions)
      {
        foreach (Label label in region.mLabels)
        {
          string textLabel = label.mText;
          // Origins are kept as doubles while placing and rounded only at draw time.
          Point2Di labelOrigin = new Point2Di(MathUtils.Round32(label.mOrigin.X), MathUtils.Round32(label.mOrigin.Y));
          // For multi-line labels each line is its own Label, and mTextMultiLine holds that line's
          // text. mText keeps the full string, which is used for the duplicate checks.
          string multiLineLabel = (string.IsNullOrEmpty(label.mTextMultiLine) ? textLabel : label.mTextMultiLine);
          float angle = label.mAngle / 10.0f;

          aGC.SelectPen(new Pen(Pen.PenStyle.SolidPen, 1, label.mFont.Color));
          aGC.SelectBrush(new Brush(Brush.BrushStyle.Solid, label.mFont.Color));
          aGC.TextOut(labelOrigin.X, labelOrigin.Y, multiLineLabel, angle);
        }
        // Each region's list is cleared after drawing, so labels are drawn once per placement
        // pass. GetPlacedLabelRects returns nothing after this call.
        region.mLabels.Clear();
      }
    }

    /// <summary>
    /// Get all the rects which are currently rendered on the screen by 
    /// the label layout.  Useful if drawing in segments and want things
    /// avoid overlapping each other.
    /// </summary>
    /// <param name="aLabelRects">Resulting rects.</param>
    public void GetPlacedLabelRects(AvoidanceRectList aLabelRects)
    {
      foreach (Region region in mRegions)
      {
        // The Capacity is raised once per region before that region's labels are appended, which
        // avoids repeated growth.
        aLabelRects.Capacity = aLabelRects.Count + region.mLabels.Count;
        foreach (Label label in region.mLabels)
        {
          AvoidanceRect newRect = new AvoidanceRect(label.mBoundingBox, label.mIsRectangular);
          aLabelRects.Add(newRect);
        }
      }
    }

    /// <summary>
    /// Determine which screen region a point falls in and return it.
    /// </summary>
    /// <param name="aScreenPoint">Point in screen coordinate space we're interested in.</param>
    /// <returns>The region that the passed point falls in, or NULL if not found.</returns>
    private Region GetLabelRegion(Point2Dd aScreenPoint)
    {
      // This is a linear scan in region order. The first region containing the point wins.
      foreach (Region region in mRegions)
      {
        if (region.mBoundingBox.IsPointInRect(aScreenPoint))
        {
          return (region);
        }
      }

      return null;
    }

    /// <summary>
    /// Setup and place the passed label from a generic point, line, or area priority.
    /// </summary>
    /// <param name="aGC">Graphic context for font determination.</param>
    /// <param name="aLabelFont">Font definition to use for determining the label font.</param>
    /// <param name="aLabel">The label to be filled in and generated.</param>
    /// <param name="aRegion">The region to place the label in (along with all avoidance regions).</param>
    /// <param name="aPlacement">Placement of the label relative to its anchor point.</param>
    /// <param name="aSymbol">Symbol drawn at the anchor point.</param>
    private bool SetupAndPlaceLabel(IGraphicsContext aGC, Font aLabelFont, Label aLabel, Region aRegion, LabelPlacement aPlacement, PointSymbolType aSymbol = PointSymbolType.MinPointSymbol)
    {
      LabelPlacement labelPlacement = aPlacement;

      if (LabelPlacement.Auto == labelPlacement)
      {
        labelPlacement = GetDefaultAutoLabelPlacement(aSymbol);
      }

      // IsLabelPresent checks only this region. A label with the same text anywhere else is
      // handled by the distance test in PlaceLabel.
      bool bIsLabelPresent = IsLabelPresent(aLabel, aRegion);
      if (bIsLabelPresent)
      {  // Reduce priority of duplicate labels so they're only placed if no other features are in the way.
        aLabel.mPriority = 0;
      }

      // Don't bother placing duplicate labels in the same region - they're just wasted effort

      if (!bIsLabelPresent)
      {
        // The false argument skips FixupAngle. Point and area labels always arrive here with angle
        // 0.
        if (!GetFeatureFont(aGC, aLabelFont, aLabel, false))
        {
          return false;
        }

        StringList textLabelList = new StringList();
        textLabelList.Add(aLabel.mText);
        if (-1 != textLabelList.First().IndexOf('\n'))
        {
          // The flags and splitting rules belong to StringUtils. Empty lines are then replaced by
          // a single space, because GetTextExtent rejects zero-size text and would abort the whole
          // label.
          textLabelList = StringUtils.ParseDelimitedString(aLabel.mText, '\n', true, true, false, true);
          for (int labelIndex = 0; labelIndex < textLabelList.Count; ++labelIndex)
          {
            if (string.IsNullOrEmpty(textLabelList[labelIndex]))
            {
              textLabelList[labelIndex] = " ";
            }
          }
        }

        // Determine the size and the bounding rectangle for the label which may be rotated
        int baselineOffset = 0;
        Size2Dd absTextSize = new Size2Dd();
        List<Size2Dd> lineTextSizes = new List<Size2Dd>();
        for (int labelIndex = 0; labelIndex < textLabelList.Count; ++labelIndex)
        {
          Size2Dd lineTextSize = new Size2Dd();
          if (!GetTextExtent(aGC, textLabelList[labelIndex], ref lineTextSize, ref baselineOffset))
          {
            return false;
          }
          lineTextSizes.Add(lineTextSize);
          
          // Each line is measured on its own. The block uses the widest width and the tallest
          // height, so every line is spaced by the same height.
          absTextSize.Width = Math.Max(absTextSize.Width, lineTextSize.Width);
          absTextSize.Height = Math.Max(absTextSize.Height, lineTextSize.Height);
        }

        Size2Dd symSize = new Size2Dd();
        // The symbol size is used only for symbols with a non-zero base. Otherwise it stays zero,
        // and placements hug the anchor point itself.
        if (0 != IconFactory.GetBaseSymbol(aSymbol))
        {
          symSize = IconFactory.GetSymbolSizeFloat(aSymbol, true, true);
        }

        Point2Dd labelOrigin = aLabel.mOrigin;
        LabelList labelList = new LabelList();
        double bbMinX = 0, bbMinY = 0, bbMaxX = 0, bbMaxY = 0;
        for (int labelIndex = 0; labelIndex < textLabelList.Count; ++labelIndex)
        {
          // Each line is a separate copy of the label so it can be placed and checked for
          // collisions on its own. If any one line fails, the whole label is dropped before any
          // line is added.
          Label thisLabel = new Label(aLabel);
          thisLabel.mOrigin = labelOrigin;
          Size2Dd lineTextSize = lineTextSizes[labelIndex];
          thisLabel.mTextSize = absTextSize;

          if (textLabelList.Count > 1)
          {
            thisLabel.mTextMultiLine = textLabelList[labelIndex];
            if (LabelPlacement.Bottom == labelPlacement
              || LabelPlacement.BottomRight == labelPlacement
              || LabelPlacement.BottomLeft == labelPlacement
              )
            {
              // Below-anchor placements stack lines downward from the anchor: line i moves down i
              // line heights.
              thisLabel.mOrigin.Y += thisLabel.mTextSize.Height * labelIndex;
            }
            else if (LabelPlacement.Left == labelPlacement
              || LabelPlacement.Center == labelPlacement
              || LabelPlacement.Right == labelPlacement
              )
            {
              // Vertically centred placements shift the block so its middle line sits on the
              // anchor. For example with 3 lines of height 20, line 0 moves +20 - 40 = -20, line 1
              // moves 0 and line 2 moves +20.
              thisLabel.mOrigin.Y += (int)((thisLabel.mTextSize.Height * (textLabelList.Count - 1)) / 2.0);
              thisLabel.mOrigin.Y -= thisLabel.mTextSize.Height * (textLabelList.Count - labelIndex - 1);
            }
            else if (LabelPlacement.LeftBaseline == labelPlacement
              || LabelPlacement.CenterBaseline == labelPlacement
              || LabelPlacement.RightBaseline == labelPlacement
              )
            {
              thisLabel.mOrigin.Y += (int)((thisLabel.mTextSize.Height * (textLabelList.Count - 1)) / 2.0);
              thisLabel.mOrigin.Y -= thisLabel.mTextSize.Height * (textLabelList.Count - labelIndex - 1);
              thisLabel.mOrigin.Y -= baselineOffset;
            }
            else
            {
              // Above-anchor placements stack upward, so the last line sits where a single line
              // would be.
              thisLabel.mOrigin.Y -= thisLabel.mTextSize.Height * (textLabelList.Count - labelIndex - 1);
            }
          }

          // The line's own width is passed as the text size and the shared block size as the line
          // size. As a result, Center and Bottom centre each line on its own width.
          thisLabel.mOrigin = OffsetLabelPosForPlacement(thisLabel.mOrigin, labelPlacement, lineTextSize, symSize, mLabelPad, baselineOffset, thisLabel.mTextSize);

          thisLabel.mBoundingBox.ul.X = thisLabel.mOrigin.X - mLabelPad;
          thisLabel.mBoundingBox.ul.Y = thisLabel.mOrigin.Y - mLabelPad;
          thisLabel.mBoundingBox.lr.X = thisLabel.mOrigin.X + lineTextSize.Width + mLabelPad;
          thisLabel.mBoundingBox.lr.Y = thisLabel.mOrigin.Y + thisLabel.mTextSize.Height + mLabelPad;
          thisLabel.mBoundingBox.ur.X = thisLabel.mBoundingBox.lr.X;
          thisLabel.mBoundingBox.ur.Y = thisLabel.mBoundingBox.ul.Y;
          thisLabel.mBoundingBox.ll.X = thisLabel.mBoundingBox.ul.X;
          thisLabel.mBoundingBox.ll.Y = thisLabel.mBoundingBox.lr.Y;

          // This branch is reached only with a non-zero angle. Point and area labels start at 0,
          // so it does not run for the callers shown here.
          if (thisLabel.mAngle != DegTenths_0)
          {
            thisLabel.mIsRectangular = false;
            if (labelIndex == 0)
            {
              double angleR = DegTenthsToRad(thisLabel.mAngle);
              // Despite their names, bbMin holds sin and cos, and bbMax holds the rotation centre.
              // They are set only for the first line, so every line rotates about the same anchor.
              bbMinX = Math.Sin(angleR);
              bbMinY = Math.Cos(angleR);
              switch (labelPlacement)
              {
                case LabelPlacement.Center:
                  bbMaxX = labelOrigin.X;
                  bbMaxY = labelOrigin.Y;
                  break;
                case LabelPlacement.TopRight:
                case LabelPlacement.Right:
                case LabelPlacement.BottomRight:
                case LabelPlacement.Bottom:
                case LabelPlacement.BottomLeft:
                case LabelPlacement.Left:
                case LabelPlacement.TopLeft:
                case LabelPlacement.Top:
                case LabelPlacement.RightBaseline:
                case LabelPlacement.CenterBaseline:
                case LabelPlacement.LeftBaseline:
                default:
                  bbMaxX = labelOrigin.X;
                  bbMaxY = labelOrigin.Y;
                  break;
              }
            }
            RotateScreenPoint(ref thisLabel.mBoundingBox.ll, bbMinX, bbMinY, bbMaxX, bbMaxY);
            RotateScreenPoint(ref thisLabel.mBoundingBox.lr, bbMinX, bbMinY, bbMaxX, bbMaxY);
            RotateScreenPoint(ref thisLabel.mBoundingBox.ul, bbMinX, bbMinY, bbMaxX, bbMaxY);
            RotateScreenPoint(ref thisLabel.mBoundingBox.ur, bbMinX, bbMinY, bbMaxX, bbMaxY);
            RotateScreenPoint(ref thisLabel.mOrigin, bbMinX, bbMinY, bbMaxX, bbMaxY);
          }

          if (PlaceLabel(thisLabel, aRegion))
          {
            labelList.AddLast(thisLabel);
            // After a line is placed, mTextSize is reset from the block maximum to the line's own
            // size.
            if (labelIndex < lineTextSizes.Count)
            {
              labelList.Last.Value.mTextSize = lineTextSizes[labelIndex];
            }
          }
          else
          {
            return false;
          }
        }

        // Lines are added only after every line has passed PlaceLabel. A partly placed multi-line
        // label therefore never ends up in the region.
        for (int labelIndex = 0; labelIndex < textLabelList.Count; ++labelIndex)
        {
          Label addlLabel = labelList.GetAt(labelIndex);
          addlLabel.mPlacement = labelPlacement;
          AddLabelToRegion(addlLabel, aRegion);
        }
      }

      return true;
    }

    /// <summary>
    /// Select a features label font.  At first glance it may seem like
    /// this should be a method of FeatureLayer, but since it needs an
    /// IGraphicsContext, which LabelPlacer knows about but no other 
    /// feature layer objects do, it is a LabelPlacer concern.
    /// </summary>
    /// <param name="aGC">Graphics context.</param>
    /// <param name="aLabelFont">Base label font to fill in.</param>
    /// <param name="aLabel">Defines top level label we want to use the generated font.</param>
    private bool GetFeatureFont(IGraphicsContext aGC, Font aLabelFont, Label aLabel, bool aFixupAngle = true)
    {
      aLabel.mFont = new Font(aLabelFont);
      // IsOpaque is given the copy's own background mode. The result decides the opaque or
      // transparent background of the copy only.
      if (aLabelFont.IsOpaque(aLabel.mFont.Background == Font.BackgroundMode.Opaque))
      {
        aLabel.mFont.Background = Font.BackgroundMode.Opaque;
      }
      else
      {
        aLabel.mFont.Background = Font.BackgroundMode.Transparent;
      }
      int mutableAngle = aLabel.mAngle;
      if (mutableAngle != 0 && aFixupAngle)
      {
        FixupAngle(ref mutableAngle);
      }
      // The angle is set on the caller's base font, not on the copy stored in the label.
      aLabelFont.SetAngle(mutableAngle, false);

      return true;
    }

    /// <summary>
    /// Given a label fill in appropriate fields and save it to the specified
    /// region if possible to be drawn on the screen.  Returns success based
    /// on whether the label could be placed in the region.
    /// </summary>
    private bool PlaceLabel(Label aLabel, Region aRegion)
    {
      // Empty text is rejected here, so the empty-text distance check further down never runs from
      // this path.
      if (string.IsNullOrEmpty(aLabel.mText))
      {
        return false;
      }

      // If possibly overlapping anything in the avoidance list the reject.

      if (!mAvoidanceRectList.IsEmpty())
      {
        Rectangle2Dd bounds = aLabel.mBoundingBox.GetBounds();

        foreach (var rect in mAvoidanceRectList)
        {
          if (LabelCollision(rect.mBoundingBox, rect.mIsRectangular, aLabel.mBoundingBox, aLabel.mIsRectangular, bounds))
          {
            return false;
          }
        }
      }

      // Now actually do a comprehensive rotated rect intersection test for this label
      // versus all labels in the current region.  Even if we move on to other regions
      // we don't want to overlap labels that hang over the edge of this region.
      // Also if the new label is larger than the current one, place it and eliminate
      // the old one by not including it in the list of finalized labels anymore.

      // If any part of the label goes off screen, reject
      if ((!mScreenRectFloat.IsPointInRect(aLabel.mBoundingBox.ll))
            || (!mScreenRectFloat.IsPointInRect(aLabel.mBoundingBox.lr))
            || (!mScreenRectFloat.IsPointInRect(aLabel.mBoundingBox.ul))
            || (!mScreenRectFloat.IsPointInRect(aLabel.mBoundingBox.ur))
          )
      {
        Rectangle2Dd inflatedView = new Rectangle2Dd(mScreenRectFloat);
        inflatedView.InflateRect(mLabelPad, mLabelPad);
        if ((!inflatedView.IsPointInRect(aLabel.mBoundingBox.ll))
            || (!inflatedView.IsPointInRect(aLabel.mBoundingBox.lr))
            || (!inflatedView.IsPointInRect(aLabel.mBoundingBox.ul))
            || (!inflatedView.IsPointInRect(aLabel.mBoundingBox.ur))
          )
        {
          return false;
        }
      }

      // Now iterate through each window and check for label rect intersections
      Rectangle2Dd bounds2 = aLabel.mBoundingBox.GetBounds();
      foreach (Region region in mRegions)
      {
        LinkedListNode<Label> nextLabel = region.mLabels.First;

        while (nextLabel != null)
        {
          //  check for anchor point test here 1. check for dup Label text 2. check for close distance with reduced priority
          Label testLabel = nextLabel.Value;
          // A label with the same text and line within half a region diagonal, squared, is demoted
          // to priority 0. For a 180 x 192 region that threshold is 69264 / 2 = 34632, about 186
          // pixels. It then loses every collision except against other priority-0 labels.
          if (!string.IsNullOrEmpty(testLabel.mText) && !string.IsNullOrEmpty(aLabel.mText))
          {
            if (testLabel.mText == aLabel.mText && testLabel.mTextMultiLine == aLabel.mTextMultiLine)
            {
              int distX = (int)(testLabel.mOrigin.X - aLabel.mOrigin.X);
              int distY = (int)(testLabel.mOrigin.Y - aLabel.mOrigin.Y);
              if (distX * distX + distY * distY < mRegionLenSquared / 2)
              {
                aLabel.mPriority = 0;
              }
            }
          }
          else if (string.IsNullOrEmpty(testLabel.mText) && string.IsNullOrEmpty(aLabel.mText))
          {
            int distX = (int)(testLabel.mOrigin.X - aLabel.mOrigin.X);
            int distY = (int)(testLabel.mOrigin.Y - aLabel.mOrigin.Y);
            if (distX * distX + distY * distY < mRegionLenSquared / 6)
            {
              aLabel.mPriority = 0;
            }
          }

          // On overlap, a strictly higher-priority new label evicts the old one from its region.
          // An equal or lower priority rejects the new label. Eviction is final even if a later
          // check in another region rejects the new label.
          if (LabelCollision(testLabel, aLabel, bounds2))
          {
            if (aLabel.mPriority > testLabel.mPriority)
            {
              // The next node is saved before the removal, because a removed LinkedListNode no
              // longer links to the rest of the list.
              LinkedListNode<Label> followingLabel = nextLabel.Next;
              region.mLabels.Remove(nextLabel);
              nextLabel = followingLabel;
              continue;
            }
            else
            {
              return false;
            }
          }
          else
          {
            nextLabel = nextLabel.Next;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Given a label that has been determined to not overlap any other
    /// currently in this region and placed on the screen, add it to this 
    /// region's label list.  To make iteration easier, we maintain the label
    /// lists in a region by priority with the front of the list being the most 
    /// important labels.  This is useful when its time to draw to screen because
    /// it insures the high priority labels are drawn first and low priority
    /// ones can be overlapped if need be.
    /// </summary>
    private void AddLabelToRegion(Label aLabel, Region aRegion)
    {
      LabelList labelList = aRegion.mLabels;

      bool added = false;
      for (LinkedListNode<Label> node = labelList.First; node != null; node = node.Next)
      {
        // A new label goes before the first existing label of equal or lower priority. The list
        // stays in descending priority, and among equals the most recently added label comes
        // first.
        if (aLabel.mPriority >= node.Value.mPriority)
        {
          labelList.AddBefore(node, aLabel);
          added = true;
          break;
        }
      }
      if (!added)
      {
        labelList.AddLast(aLabel);
      }
    }

    /// <summary>
    /// Correct for labels with angles between 90 and 270. Make sure all labels are readable
    /// by flipping them upright and rounding their orientation.
    /// </summary>
    /// <param name="aAngle">Angle to correct in tenths of degree.</param>
    private void FixupAngle(ref int aAngle)
    {
      // The precondition is an angle in [0, 3600). The upright flip keeps 90 and 270 as they are.
      // Rounding can reach 3600 for inputs of 3585 or more, and unlike LabelLine this is not
      // wrapped here.
      exc.Assert(aAngle >= DegTenths_0 && aAngle < DegTenths_360);

      // Make sure text is upright
      if (aAngle > DegTenths_90 && aAngle < DegTenths_180)
      {
        aAngle = aAngle + DegTenths_180; // [ 90-180) += 180
      }
      else if (aAngle >= DegTenths_180 && aAngle < DegTenths_270)
      {
        aAngle = aAngle - DegTenths_180; // [180-270) -= 180
      }

      // Round to 30 degrees so that there are only a small # of possibilities
      int jump = (aAngle + DegTenths_Delta / 2) / DegTenths_Delta;
      aAngle = jump * DegTenths_Delta;
    }

    /// <summary>
    /// Indicates whether any label is present in the list that has the
    /// same spelling as the passed one.
    /// </summary>
    /// <param name="aLabel">Label to check.</param>
    /// <param name="aRegion">Region to check against.</param>
    /// <returns>true if label found, false otherwise.</returns>
    private bool IsLabelPresent(Label aLabel, Region aRegion)
    {
      foreach (Label label in aRegion.mLabels)
      {
        // This is an exact, culture-sensitive comparison of the full text. Multi-line labels
        // compare on the whole string, so every line of a placed multi-line label matches.
        if (String.Compare(label.mText, aLabel.mText) == 0)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Determine the extent of a string in the given font.
    /// </summary>
    /// <param name="aGC">Graphics context for extent determination.</param>
    /// <param name="aText">String to determine extent of.</param>
    /// <param name="aSize">Width/Height response.</param>
    /// <param name="aBaselineOffset">Offset y of where the baseline is.</param>
    private bool GetTextExtent(IGraphicsContext aGC, string aText, ref Size2Dd aSize, ref int aBaselineOffset)
    {
      Size2Di sizeInt = aGC.GetTextExtent(aText);
      // A zero-width or zero-height extent means there is nothing drawable, and the caller
      // abandons the label.
      if (sizeInt.Width == 0 || sizeInt.Height == 0)
      {
        return (false);
      }

      aSize.Width = sizeInt.Width;
      aSize.Height = sizeInt.Height;
      // The padding is recalculated from every measurement, as one eighth of the text height. For
      // example 24-pixel text gives a pad of 3. The last string measured sets the pad for all
      // later placements and collision checks.
      mLabelPad = aSize.Height / 8;

      // The baseline offset is always zero here, so the Baseline placements behave like their
      // non-baseline counterparts.
      aBaselineOffset = 0;

      return true;
    }

    /// <summary>
    /// Find the largest visible segment of the line.
    /// If that part is too small (i.e. the line is going to be crowded out)
    /// then return false.
    /// </summary>
    /// <param name="aScreenPts">Screen points to look at.</param>
    /// <param name="aStartPt">Resulting start of gap.</param>
    /// <param name="aEndPt">Resulting end of gap.</param>
    /// <param name="aLine">The line feature this label is for (to detect possibly closed lines).</param> 
    private static bool FindLineLabelStart(PointList2Di aScreenPts, ref Point2Di aStartPt, ref Point2Di aEndPt, FeatureLine aLine, Rectangle2Di aScreenRect)
    {
      // This needs at least one point. With a single point the segment loop does not run and
      // haveGap stays false.
      exc.Assert(aScreenPts.Count > 0);

      Rectangle2Di visibleScreenRect = new Rectangle2Di(aScreenRect);
      
      // Right and bottom are pulled in by one pixel, so clipped points stay inside the drawable
      // pixel range.
      visibleScreenRect.Right--;
      visibleScreenRect.Bottom--;

      int biggestGapSizeSq = 0;
      int biggestGapIdx = 0;
      bool haveGap = false;

      Point2Di currStartPt = new Point2Di();
      Point2Di currEndPt = new Point2Di();

      // Figure out the length of the longest clipped segment and also the total line length
      int totalDrawnLineLen = 0;
      for (int idx = 1; idx < aScreenPts.Count; ++idx)
      {
        currStartPt = aScreenPts[idx - 1];
        currEndPt = aScreenPts[idx];

        if (CoordinateTransforms.ClipLine(ref currStartPt, ref currEndPt, visibleScreenRect))
        {
          // Segments are ordered using Point2Di's own comparison, so the gap start and end do not
          // depend on the line's direction.
          if (currStartPt > currEndPt)
          { // Always go from upper left to lower right to make things easier
            Point2Di tempPt = new Point2Di(currStartPt);
            currStartPt = currEndPt;
            currEndPt = tempPt;
          }

          // Keep track of biggest gap seen so far, the total drawn line dist, and
          // the location of the segment with the biggest visible gap.
          int diffX = currStartPt.X - currEndPt.X;
          int diffY = currStartPt.Y - currEndPt.Y;
          int currSegLenSq = diffY * diffY + diffX * diffX;

          // The total length uses the fast hypotenuse approximation. The biggest-gap comparison
          // uses exact squared lengths.
          totalDrawnLineLen += MeasureUtils.FastHypotenuse(diffX, diffY);

          if (currSegLenSq > biggestGapSizeSq)
          {
            biggestGapSizeSq = currSegLenSq;
            aStartPt = currStartPt;
            aEndPt = currEndPt;
            haveGap = true;
            biggestGapIdx = idx - 1;
          }
        }
      }      

      // Now determine whether the segment we found is smaller than our minimum size. If so
      // lets have another look.  This case occurs with lines that are shorter than
      // the screen width and they're centered on the middle of the screen or 
      // attached to another feature.  What makes this not so easy is that one of
      // the points touching the screen may be the center of an area feature
      // which means including it under the label would kill it.

      int minDim = Math.Min(aScreenRect.Width(), aScreenRect.Height());
      // The thresholds scale with the shorter screen side. On a 1080-wide screen the minimum gap
      // is 54 pixels (squared, 2916) and the minimum total drawn length is 540.
      int minGapSize = minDim / 20;
      int minGapSizeSq = minGapSize * minGapSize;
      int minDrawnLineLen = minDim / 2;

      FeatureClass.LineFeatureClass lineFC = aLine.GetClassification();
      // The line counts as closed when its first and last screen points are equal.
      bool bLineIsClosed = aScreenPts.First().Equals(aScreenPts.Last());

      // Preserve line end labels except for area borders and contours

      if (biggestGapSizeSq < minGapSizeSq
          && totalDrawnLineLen < minDrawnLineLen
          && (FeatureClass.LineFeatureClass.LFC_UNKNOWN == lineFC && !bLineIsClosed ||
          MathUtils.IsValueInRange((UInt16)lineFC, (ushort)FeatureClass.LineFeatureClass.LFC_CULT_MILITARY_GRID_10KM_LINE, (ushort)FeatureClass.LineFeatureClass.LFC_CULT_MILITARY_GRID_10KM_LINE) ||
          MathUtils.IsValueInRange((UInt16)lineFC, (ushort)FeatureClass.LineFeatureClass.LFC_CULT_COORD_GRID_6_MINUTE_LINE, (ushort)FeatureClass.LineFeatureClass.LFC_CULT_COORD_GRID_1_MINUTE_LINE) &&
          MathUtils.IsValueInRange((UInt16)lineFC, (ushort)FeatureClass.LineFeatureClass.LFC_CULT_PROJ_COORD_GRID_LINE_UTM, (ushort)FeatureClass.LineFeatureClass.LFC_CULT_PROJ_COORD_GRID_LINE_MGA)))
      {
        // For qualifying lines, the label is rejected when every point fits within a quarter of
        // the screen on both axes. Breaking out early, on a larger extent, keeps the label.
        int maxHalfScreenWidth = aScreenRect.Width() / 4;
        int maxHalfScreenHeight = aScreenRect.Height() / 4;

        Rectangle2Di linePointRect = new Rectangle2Di();
        linePointRect.Left = linePointRect.Right = aScreenPts[0].X;
        linePointRect.Bottom = linePointRect.Top = aScreenPts[0].Y;

        int idx = 0;
        for (idx = 1; idx < aScreenPts.Count; ++idx)
        {
          // Grow the rect
          linePointRect.Left = Math.Min(linePointRect.Left, aScreenPts[idx].X);
          linePointRect.Right = Math.Max(linePointRect.Right, aScreenPts[idx].X);
          linePointRect.Bottom = Math.Max(linePointRect.Bottom, aScreenPts[idx].Y);
          linePointRect.Top = Math.Min(linePointRect.Top, aScreenPts[idx].Y);

          // If we've crossed out of the half screen size in either dimension then we can't place the label
          // in the center point of this line and instead should nail this check.  Unless the line is short,
          // we don't want to kill it completely. Actually only do this check for contours and grid lines - for
          // other types the contours and grids dimension checks should kill all small featuures. Some feature 
          // types that are explicitly line labeled do have other Contour and Grid type lines for the purposes
          // styling though.

          if (linePointRect.Width() > maxHalfScreenWidth || linePointRect.Height() > maxHalfScreenHeight)
          {
            break;
          }
        }
        if (idx == aScreenPts.Count)
        {
          return false;
        }
      }
      
      // First detect whether we are in the case of a short line that starts/ends at a particular
      // point and is in the center of the screen.  In this case we really don't want to label
      // it if the overall length of the line isn't long enough.  If on the other hand the
      // overall linework is sufficient then allow the label to be placed.

      if (aScreenPts.Count > 2 && biggestGapSizeSq < minGapSizeSq)
      {
        bool foundSecondPt = false;
        for (int idx = 0; idx < 2; ++idx)
        {
          if (idx == 0 && (biggestGapIdx + 2) < aScreenPts.Count)
          {
            currStartPt = aScreenPts[biggestGapIdx + 1];
            currEndPt = aScreenPts[biggestGapIdx + 2];
          }
          else if (1 == idx && biggestGapIdx > 0 && !foundSecondPt)
          {
            currStartPt = aScreenPts[biggestGapIdx - 1];
            currEndPt = aScreenPts[biggestGapIdx];
          }
          else
          {
            continue;
          }

          if (CoordinateTransforms.ClipLineToScreen(ref currStartPt, ref currEndPt))
          {
            Point2Di origStart = aStartPt; // Make sure we don't lose the start and end parts of this line in the process. 
            Point2Di origEnd = aEndPt;

            // The neighbour is joined at whichever endpoint it shares with the current gap, so the
            // combined span grows in that direction.
            if (currStartPt.Equals(aEndPt))
            { // Keep going in the same direction
              origEnd = currEndPt;
            }
            else if (currStartPt.Equals(aStartPt))
            {   // Reverse direction
              origStart = currEndPt;
            }
            else if (currEndPt.Equals(aEndPt))
            {
              origEnd = currStartPt;
            }
            else if (currEndPt.Equals(aStartPt))
            {
              origStart = currStartPt;
            }

            int diffX = origEnd.X - origStart.X;
            int diffY = origEnd.Y - origStart.Y;

            int segLenSq = (diffY * diffY) + (diffX * diffX);
            if (segLenSq > biggestGapSizeSq)
            {
              aStartPt = origStart;
              aEndPt = origEnd;
              biggestGapSizeSq = segLenSq;

              if (segLenSq >= minGapSizeSq)
              {
                break;
              }

              if (1 == idx && biggestGapIdx > 1)
              {
                // Lowering idx makes the loop increment return it to 0, so the next pass looks at
                // the segment after the moved index.
                idx--; // Try this one more time (will be at idx 0).
                biggestGapIdx--;
              }
              else if (0 == idx)
              {
                if (foundSecondPt || (0 == biggestGapIdx))
                { // If we came in the 2nd point and already found it present
                  // of it at start then the new one is the only option
                  idx--; // Try this one more time (will be at idx 0).
                  biggestGapIdx++;
                  foundSecondPt = true;
                }
              }
            }
          }
        }
      }
      else if (biggestGapSizeSq < minGapSizeSq)
      {  // If this line segment is short then at least extend points a little so we'll have something to go on.
        // With two or fewer points, the label falls back to the span from the first point to the
        // last.
        aStartPt = aScreenPts.First();
        aEndPt = aScreenPts.Last();

        if (aScreenRect.IsPointInRect(aStartPt)) // Only do this for points that are on the screen proper.
        {
          if (aLine != null)
          {
            PolyPoint pntsNative = aLine.GetPointsNative();
            if (pntsNative.Count >= 2)
            {
              if (!pntsNative[0].Equals(pntsNative[1]))
              {
                // The direction comes from the first two native points. The endpoints are then
                // pushed about 20 pixels apart along it, giving the angle calculation a usable
                // span. The Y signs are flipped for screen space.
                Point2Dd tmp = new Point2Dd(pntsNative[1].X - pntsNative[0].X, pntsNative[1].Y - pntsNative[0].Y);
                // Horizontal and vertical native segments are widened by just one pixel, which is
                // enough to fix the 0 or 90 degree angle.
                if (0.0 == tmp.Y)
                {
                  aStartPt.X -= 1;
                  aEndPt.X += 1;
                }
                else if (0.0 == tmp.X)
                {
                  aStartPt.Y -= 1;
                  aEndPt.Y += 1;
                }
                else
                {
                  double ang = Math.Atan2(tmp.Y, tmp.X);
                  int diffX = MathUtils.Round32(20.0 * Math.Cos(ang));
                  int diffY = MathUtils.Round32(20.0 * Math.Sin(ang));

                  aStartPt.X -= diffX;
                  aStartPt.Y += diffY;
                  aEndPt.X += diffX;
                  aEndPt.Y -= diffY;
                }


                if (CoordinateTransforms.ClipLineToScreen(ref aStartPt, ref aEndPt))
                {
                  if (aStartPt > aEndPt)
                  { // Always go from upper left to lower right to make things easier
                    Point2Di tempPt = aStartPt;
                    aStartPt = aEndPt;
                    aEndPt = tempPt;
                  }

                  return true;
                }
                return false;
              }
            }
          }
          // This is also reached when the native points are fewer than two or the first two are
          // equal. The unextended first-to-last span is then returned.
          return true;
        }
        return false;
      }

      return haveGap;
    }

    /// <summary>
    /// Given a symbol function return what we think is a reasonable default placement for it...
    /// </summary>
    /// <param name="aSymbol">Symbol to determine label placement for.</param>
    /// <returns>What we think is the best label placement for the passed symbol.</returns>
    private static LabelPlacement GetDefaultAutoLabelPlacement(PointSymbolType aSymbol)
    {
      // Symbols with a drawn base are labelled to the upper right so the text clears the icon.
      // Otherwise the label is centred on the anchor.
      if (0 != IconFactory.GetBaseSymbol(aSymbol))
      {
        return LabelPlacement.TopRight;
      }
      return LabelPlacement.Center;
    }

    /// <summary>
    /// Given a point and a label placement move it the width and height of the
    /// text this distance in the specified direction.
    /// </summary>
    /// <param name="aLabelOrigin">Origin for label text we want to place.</param>
    /// <param name="aPlacement">Enum specifying where text should be placed realtive to origin.</param>
    /// <param name="aTextSize">Size of the text font to be used to draw this label.</param>
    /// <param name="aSymSize">Size of the symbol to be used to draw this point.</param>
    /// <param name="aLabelPad">Amount of space to put around each side of the text.</param>
    /// <param name="aBaselineOffset">Where the base line of this label is.</param>
    /// <param name="aTextLineSize">Text size of the single line of text composing this text box.</param>
    /// <returns>New origin for label text we want to place (eg top left).</returns>
    private static Point2Dd OffsetLabelPosForPlacement(Point2Dd aLabelOrigin, LabelPlacement aPlacement,
      Size2Dd aTextSize, Size2Dd aSymSize, double aLabelPad, int aBaselineOffset, Size2Dd aTextLineSize)
    {
      Point2Dd newOrigin = new Point2Dd(aLabelOrigin);
      Size2Dd origTextSize = new Size2Dd(aTextLineSize);
      switch (aPlacement)
      {
        case LabelPlacement.Center:
        case LabelPlacement.CenterBaseline:
          newOrigin.X -= aTextSize.Width / 2.0;
          // Vertical offsets use the line height passed in, while the horizontal centring uses the
          // text size argument. The caller passes these swapped relative to the parameter names.
          newOrigin.Y -= origTextSize.Height / 2.0;
          break;

        // The default case covers TopRight and any unlisted placement: to the right of the symbol
        // and above it by the text height plus pad.
        default:
          newOrigin.X += aSymSize.Width / 2.0;
          newOrigin.Y -= aSymSize.Height / 2.0 + origTextSize.Height + aLabelPad;
          break;

        case LabelPlacement.Right:
        case LabelPlacement.RightBaseline:
          newOrigin.X += aSymSize.Width / 2.0;
          newOrigin.Y -= origTextSize.Height / 2.0;
          break;

        case LabelPlacement.BottomRight:
          newOrigin.X += aSymSize.Width / 2.0;
          newOrigin.Y += aSymSize.Height / 2.0 + aLabelPad;
          break;

        case LabelPlacement.Bottom:
          newOrigin.X -= aTextSize.Width / 2.0;
          newOrigin.Y += aSymSize.Height / 2.0 + aLabelPad;
          break;

        case LabelPlacement.BottomLeft:
          newOrigin.X -= aSymSize.Width / 2.0 + origTextSize.Width + aLabelPad;
          newOrigin.Y += aSymSize.Height / 2.0 + aLabelPad;
          break;

        case LabelPlacement.Left:
        case LabelPlacement.LeftBaseline:
          newOrigin.X -= aSymSize.Width / 2.0 + origTextSize.Width + aLabelPad;
          newOrigin.Y -= origTextSize.Height / 2.0;
          break;

        case LabelPlacement.TopLeft:
          newOrigin.X -= aSymSize.Width / 2.0 + origTextSize.Width + aLabelPad;
          newOrigin.Y -= aSymSize.Height / 2.0 + origTextSize.Height + aLabelPad;
          break;

        case LabelPlacement.Top:
          newOrigin.X -= aTextSize.Width / 2.0;
          newOrigin.Y -= origTextSize.Height + aSymSize.Height / 2.0 + aLabelPad;
          break;
      }

      if (LabelPlacement.RightBaseline == aPlacement || LabelPlacement.CenterBaseline == aPlacement || LabelPlacement.LeftBaseline == aPlacement)
      {
        newOrigin.Y -= aBaselineOffset;
      }

      return newOrigin;
    }

    /// <summary>
    /// Rotate a single screen point about the specified axes.
    /// </summary> 
    static void RotateScreenPoint(ref Point2Dd aPt, double aSinTheta, double aCosTheta, double aOrigX = 0.0, double aOrigY = 0.0)
    {
      // Y is flipped around the call, as is the centre Y, so the rotation is done in a Y-up frame
      // and mapped back to screen space.
      aPt.Y = -aPt.Y;
      Transforms.Rotate(ref aPt.X, ref aPt.Y, aSinTheta, aCosTheta, aOrigX, -aOrigY);
      aPt.Y = -aPt.Y;
    }

    /// <summary>
    /// Test whether two rotated labels are colliding.
    /// </summary>
    /// <param name="aLabel1">A label to test.</param>
    /// <param name="aLabel2">Another label to test.</param>
    /// <param name="aLabelBounds2">Bounds of aLabel2 as a first try simple box check.</param>
    /// <returns>true if overlapping, false otherwise.</returns>
    static private bool LabelCollision(Label aLabel1, Label aLabel2, Rectangle2Dd aLabelBounds2)
    {
      return LabelCollision(aLabel1.mBoundingBox, aLabel1.mIsRectangular, aLabel2.mBoundingBox, aLabel2.mIsRectangular, aLabelBounds2);
    }

    /// <summary>
    /// Test whether two rotated label rects are colliding.  Goal is to do this
    /// in general for arbitrary rotated rects, but in practice in the current
    /// labeling system because line labels are rotated and point labels are not,
    /// it just tests for overlap of a rect with a non-rect which makes it easier
    /// to do a more robust assessment that returns better results.  But eventually
    /// if we wanted the collision routine to be generalizable then we need to work
    /// out all of the corner cases involved in an arbitrary rect - eg three colinear
    /// points, two of which are shared.  That stuff is doable, but computationally
    /// expensive.  For now, taking the easy way out....
    /// </summary>
    /// <param name="aLbl1Rect">Label rect 1.</param>
    /// <param name="aLbl1IsRect">Whether label rect 1 is an axis aligned rect.</param>
    /// <param name="aLbl2Rect">Label rect 2.</param>
    /// <param name="aLbl2IsRect">Whether label rect 2 is an axis aligned rect.</param>
    /// <param name="aLbl2Bounds">Bounds of aLbl2Rect as a first try simple box check.</param>
    /// <returns>true if overlapping, false otherwise.</returns>
    static private bool LabelCollision(RotatedRectangle2Dd aLbl1Rect, bool aLbl1IsRect, RotatedRectangle2Dd aLbl2Rect, bool aLbl2IsRect, Rectangle2Dd aLbl2Bounds)
    {
      // The cheap axis-aligned bounds test is done first. Two axis-aligned boxes whose bounds
      // intersect definitely overlap, so they need no further test.
      if (!aLbl1Rect.GetBounds().Intersects(aLbl2Bounds))
      {
        return false;
      }

      if (aLbl1IsRect && aLbl2IsRect)
      {
        return true;
      }

      // For rotated boxes, overlap is found by a corner of one box inside the other, or by
      // crossing diagonals. The diagonal test catches cross-shaped overlaps where no corner is
      // inside.
      if (
          // A point of label 2 is in label 1
          PointInRect(aLbl2Rect.ul, aLbl1Rect.ul, aLbl1Rect.ur, aLbl1Rect.lr, aLbl1Rect.ll)
          || PointInRect(aLbl2Rect.ur, aLbl1Rect.ul, aLbl1Rect.ur, aLbl1Rect.lr, aLbl1Rect.ll)
          || PointInRect(aLbl2Rect.lr, aLbl1Rect.ul, aLbl1Rect.ur, aLbl1Rect.lr, aLbl1Rect.ll)
          || PointInRect(aLbl2Rect.ll, aLbl1Rect.ul, aLbl1Rect.ur, aLbl1Rect.lr, aLbl1Rect.ll)
          // A point of label 1 is in label 2
          || PointInRect(aLbl1Rect.ul, aLbl2Rect.ul, aLbl2Rect.ur, aLbl2Rect.lr, aLbl2Rect.ll)
          || PointInRect(aLbl1Rect.ur, aLbl2Rect.ul, aLbl2Rect.ur, aLbl2Rect.lr, aLbl2Rect.ll)
          || PointInRect(aLbl1Rect.lr, aLbl2Rect.ul, aLbl2Rect.ur, aLbl2Rect.lr, aLbl2Rect.ll)
          || PointInRect(aLbl1Rect.ll, aLbl2Rect.ul, aLbl2Rect.ur, aLbl2Rect.lr, aLbl2Rect.ll)
          // A segment from label 1 intersects label 2
          || SegmentIntersect(aLbl1Rect.ul, aLbl1Rect.lr, aLbl2Rect.ul, aLbl2Rect.lr)
          || SegmentIntersect(aLbl1Rect.ul, aLbl1Rect.lr, aLbl2Rect.ur, aLbl2Rect.ll)
          || SegmentIntersect(aLbl1Rect.ur, aLbl1Rect.ll, aLbl2Rect.ul, aLbl2Rect.lr)
          || SegmentIntersect(aLbl1Rect.ur, aLbl1Rect.ll, aLbl2Rect.ur, aLbl2Rect.ll))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Determine whether a test point is in bited by the supplied points.
    /// </summary>
    /// <param name="aPt">Test point to check.</param>
    /// <param name="aUL">Corner 1 of rect.</param>
    /// <param name="aUR">Corner 2 of rect.</param>
    /// <param name="aLR">Corner 3 of rect.</param>
    /// <param name="aLL">Corner 4 of rect.</param>
    /// <returns>true if point inside, false otherwise.</returns>
    static private bool PointInRect(Point2Dd aPt, Point2Dd aUL, Point2Dd aUR, Point2Dd aLR, Point2Dd aLL)
    {
      bool ret = false;

      double prod1 = 0.0;
      double prod2 = 0.0;
      prod1 = CrossProd2D(aUL, aUR, aPt);
      prod2 = CrossProd2D(aLL, aLR, aPt);
      // The point is outside when it lies strictly on the same side of both the top and bottom
      // edges. Points exactly on an edge count as inside.
      if ((prod1 < 0 && prod2 < 0) || (prod1 > 0 && prod2 > 0))
      {
        ret = false;
      }
      else
      {
        // Screen point inside y-range -- check x-range of box.
        prod1 = CrossProd2D(aUR, aLR, aPt);
        prod2 = CrossProd2D(aUL, aLL, aPt);
        if ((prod1 < 0 && prod2 < 0) || (prod1 > 0 && prod2 > 0))
        {
          ret = false;
        }
        else
        {
          ret = true;
        }
      }

      return ret;
    }

    /// <summary>
    /// Determine whether two lines intersect in a more robust way (using 
    /// the scanline idea) than found in the snapgrid code.  Eventually
    /// later we can merge the two paths.
    /// </summary>
    /// <param name="aA0">First point of line 1.</param>
    /// <param name="aA1">Second point of line 1.</param>
    /// <param name="aB0">First point of line 2.</param>
    /// <param name="aB1">Second point of line 2.</param>
    /// <returns>true if the segments intersect, false otherwise.</returns>
    static private bool SegmentIntersect(Point2Dd aA0, Point2Dd aA1, Point2Dd aB0, Point2Dd aB1)
    {
      double prod1 = 0.0;
      double prod2 = 0.0;
      double minA = 0.0;
      double maxA = 0.0;
      double minB = 0.0;
      double maxB = 0.0;

      prod1 = CrossProd2D(aA0, aA1, aB0);
      prod2 = CrossProd2D(aA0, aA1, aB1);
      if ((prod1 < 0 && prod2 < 0) || (prod1 > 0 && prod2 > 0))
      {
        return false;
      }

      prod1 = CrossProd2D(aB0, aB1, aA0);
      prod2 = CrossProd2D(aB0, aB1, aA1);
      if ((prod1 < 0 && prod2 < 0) || (prod1 > 0 && prod2 > 0))
      {
        return false;
      }

      // The test is a proper crossing unless an endpoint of A is collinear with B. The collinear
      // case falls through to the range overlap test.
      if (prod1 != 0.0 && prod2 != 0.0) // If neither end of seg 1 lies on the line of seg 2 then they cross
      {
        return true;
      }

      // Target the minimization idea specifically to be allowing for
      // basically greater than horizontal slope lines which is the
      // current use and also a more general test in case desired.

      if (aA0.X != aA1.X)
      {
        if (aA0.X < aA1.X)
        {
          minA = aA0.X;
          maxA = aA1.X;
        }
        else
        {
          minA = aA1.X;
          maxA = aA0.X;
        }
        if (aB0.X < aB1.X)
        {
          minB = aB0.X;
          maxB = aB1.X;
        }
        else
        {
          minB = aB1.X;
          maxB = aB0.X;
        }
      }
      else
      {
        if (aA0.Y < aA1.Y)
        {
          minA = aA0.Y;
          maxA = aA1.Y;
        }
        else
        {
          minA = aA1.Y;
          maxA = aA0.Y;
        }
        if (aB0.Y < aB1.Y)
        {
          minB = aB0.Y;
          maxB = aB1.Y;
        }
        else
        {
          minB = aB1.Y;
          maxB = aB0.Y;
        }
      }

      // Given minimized ranges, now if they don't overlap then return
      // false to say no intersection, same side.  Note opposite of
      // scanline version where colinear overlapping segments were considered
      // not intersecting.

      if (maxA < minB || maxB < minA)
      {
        return false;
      }

      return (true);
    }

    /// <summary>
    /// Cross product.
    /// </summary>
    static private double CrossProd2D(Point2Dd aA, Point2Dd aB, Point2Dd aC)
    {
      // Z component of cross product of AB x AC
      double prod = (aB.X - aA.X) * (aC.Y - aA.Y) - (aB.Y - aA.Y) * (aC.X - aA.X);

      return (prod);
    }

    static private int RadToDegTenths(double aRad)
    {
      // Radians become tenths of a degree, truncated toward zero. For example pi/4 gives 450 and
      // -pi/2 gives -900.
      return (int)(aRad * DegTenths_180 / Math.PI);
    }

    static private double DegTenthsToRad(int aDegTenths)
    {
      return (aDegTenths) * Math.PI / DegTenths_180;
    }
  }
}
