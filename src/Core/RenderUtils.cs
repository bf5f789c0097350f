using System.Text;

namespace WelvaZo.Core
{
    // this class contains some usefulk rendering utils
    static public class RenderUtils
    {
        // these values are not defined in CoreDefs because they don't apply generically to all values.  
        // they are however constant and not user selectable
        private const double InterpMuEpsilon = 1e-10;
        /// <summary>
        /// The range is widened by 1e-10 so t or u from floating rounding just beyond 0 or 1 does
        /// not fire the assert.
        /// </summary>
        private const double MinMu           = -InterpMuEpsilon;
        private const double MaxMu           = 1 + InterpMuEpsilon;

        /// <summary>
        /// BilinearlyInterpolate - interpolates value within a bilinear area
        /// </summary>
        /// <returns> Interpolated value </returns>
        /// This function computes the value of a variable within a 2D
        /// bilinear area. Three user supplied variables depict the values of
        /// the specified variable at three locations within the 2D bilinear
        /// area. The 4th value is computed via a bilinear interpolation,
        /// in which two 1D linear interpolations are done.
        /// One on the left edge of the area and another on the right edge.
        /// A second linear interpolation is then done along these values
        /// to get the variable's value at the final point.
        /// Also parameters are t and u values defining variable's position
        /// within the 2D bilinear area, with 4 calls to this routine, the
        /// variables's value is defined at 4 locations within the 2D area.
        /// The interpolation position is defined by the t & u parameters,
        /// which define the horizontal(t) and vertical(u) parameter defining
        /// the interpolation position along a unit square. Notice that the
        /// 2D interpolation area doesn't need to be a square, it can be
        /// a rectangle or any parallelogram shape, the interpolation
        /// area is normalized as a unit square prior to the interpolation.
        /// The values of t & u must lie within the range 0 - 1.

        public static double BilinearlyInterpolate(double aT, double aU, double aTL, double aTR, double aBR, double aBL)
        {
            exc.Assert(MathUtils.IsValueInRange(aT, MinMu, MaxMu));
            exc.Assert(MathUtils.IsValueInRange(aU, MinMu, MaxMu));

            // This interpolates along the bottom edge (BL to BR), then blends toward the top edge
            // by aU; at t = 0.5 and u = 0, BL = 0 and BR = 10 give 5.
            double lLeftEdgeInterpVal = aBL + ((aBR - aBL) * aT);
            return lLeftEdgeInterpVal + ((aTL + ((aTR - aTL) * aT)) - lLeftEdgeInterpVal) * aU;
        }

        // this is bilinear color inperolation
        public static Color BilinearlyInterpolate(double aT, double aU, Color aTL, Color aTR, Color aBR, Color aBL)
        {
            // The cast truncates toward zero: 127.9 becomes 127. Corner values between 0 and 255
            // keep the result in range.
            byte r = (byte)BilinearlyInterpolate(aT, aU, aTL.R, aTR.R, aBR.R, aBL.R);
            byte g = (byte)BilinearlyInterpolate(aT, aU, aTL.G, aTR.G, aBR.G, aBL.G);
            byte b = (byte)BilinearlyInterpolate(aT, aU, aTL.B, aTR.B, aBR.B, aBL.B);
            byte a = (byte)BilinearlyInterpolate(aT, aU, aTL.A, aTR.A, aBR.A, aBL.A);

            return new Color(r, g, b, a);
        }

        // these following render functions are for previw JavaScript preview purposes and use gc functions and structures
        // draw point symbol and sample point label on gc context for preview purpose.
        public static void DrawPointPreview(IGraphicsContext aGC, PointSymbolType aSymbol, UIFactory.Font aLabelFont)
        {
            // The preview is always drawn at the centre of the context, whatever size it has.
            aGC.SetBkColor(Map.Configuration.BackgroundColor);
            Point2Di lSampleStartPoint = new Point2Di(aGC.Width() / 2, aGC.Height() / 2);

            // symbol might be unknown, and we wanna draw label regardless.
            if (aSymbol != PointSymbolType.Unknown)
                IconFactory.DrawSymbol(aGC, lSampleStartPoint, aSymbol);

            // sample label
            string lSampleText = Localization.GetString("core_sample_label");
            Size2Di lSampleTextSize = aGC.GetTextExtent(lSampleText);

            Size2Dd lSymbolSize = new Size2Dd(0, 0);
            // The label offset uses the symbol height only when it has a known base symbol;
            // otherwise a zero size leaves the label 4 pixels above the centre.
            if (IconFactory.GetBaseSymbol(aSymbol) != PointSymbolType.Unknown)
                lSymbolSize = IconFactory.GetSymbolSizeFloat(aSymbol, true, true);

            // Apply a y offset based on the size of the point for a slightly friendlier label offset.
            int labelMagicNumber = 4;
            int labelXOffset = lSampleTextSize.Width / 2;
            // The text is raised by half the symbol height plus 4 pixels, so for a 16 px symbol it
            // sits 12 px above the centre.
            int labelYOffset = (int)(lSymbolSize.Height / 2) + labelMagicNumber;
            // Text colour comes from the selected pen and brush, so both are set to the font
            // colour before TextOut.
            aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.SOLID, 1, aLabelFont.Color));
            aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.SOLID, aLabelFont.Color));
            aGC.TextOut(lSampleStartPoint.X - labelXOffset, lSampleStartPoint.Y - labelYOffset, lSampleText, 0.0f);
        }

        // Draw line and sample point labell on graphics context for preview purpose
        public static void DrawLinePreview(IGraphicsContext aGC, UIFactory.Pen aLineStyle, UIFactory.Font aLabelFont)
        {
            aGC.SetBkColor(Map.Configuration.BackgroundColor);

            // line
            PointList2Di lLinePointList = new PointList2Di();
            // Keeps an 8 px margin at each end so wide pens and caps are not clipped at the edge.
            int lLineExtrusion = 8;
            lLinePointList.Add(new Point2Di(lLineExtrusion, aGC.Height() / 2));
            lLinePointList.Add(new Point2Di(aGC.Width() - lLineExtrusion, aGC.Height() / 2));
            aGC.SelectPen(aLineStyle);
            aGC.PolyLine(lLinePointList, false);

            // label
            string lSampleText = Localization.GetString("core_sample_label");
            Size2Di lSampleTextSize = aGC.GetTextExtent(lSampleText);

            // Apply a small y offset for a slightly friendlier label offset.
            int lcm = 4;
            int labelXOffset = lSampleTextSize.Width / 2;
            // The label sits 4 px above the line's y position.
            int labelYOffset = lcm;
            aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.SOLID, 1, aLabelFont.Color));
            aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.SOLID, aLabelFont.Color));
            aGC.TextOut((aGC.Width() / 2) - labelXOffset, (aGC.Height() / 2) - labelYOffset, lSampleText, 0.0f);
        }

        // Draw area and sample point label on graphics context for preview purpose
        public static void DrawAreaPreview(IGraphicsContext aGC, FeatureArea.AreaStyle aAreaStyle, UIFactory.Font aLabelFont)
        {
            aGC.SetBkColor(Map.Configuration.BackgroundColor);

            // box area representation
            PointListList2Di lPointListList = new PointListList2Di();
            PointList2Di lPointList = new PointList2Di();
            int lAreaExtrusion = 8;
            lPointList.Add(new Point2Di(lAreaExtrusion, lAreaExtrusion));
            lPointList.Add(new Point2Di(aGC.Width() - lAreaExtrusion, lAreaExtrusion));
            lPointList.Add(new Point2Di(aGC.Width() - lAreaExtrusion, aGC.Height() - lAreaExtrusion));
            lPointList.Add(new Point2Di(lAreaExtrusion, aGC.Height() - lAreaExtrusion));
            // The first point is repeated so the outline is closed.
            lPointList.Add(new Point2Di(lAreaExtrusion, lAreaExtrusion));
            lPointListList.Add(lPointList);

            // draw the area using (fill & boundary)
            aGC.SelectBrush(aAreaStyle.Item1);
            aGC.SelectPen(aAreaStyle.Item2);

            // A NULL brush or pen style means that part is not drawn, so a style with only an
            // outline or only a fill still previews.
            if (aAreaStyle.Item1.Style() != UIFactory.Brush.BrushStyle.NULL)
                aGC.PolyPolygon(lPointListList);

            if (aAreaStyle.Item2.Style() != UIFactory.Pen.PenStyle.NULL)
                aGC.PolyPolyLine(lPointListList, true);

            // label
            string lSampleText = Localization.GetString("core_sample_label");
            Size2Di lSampleTextSize = aGC.GetTextExtent(lSampleText);

            // Center the label within the area.
            int labelXOffset = lSampleTextSize.Width / 2;
            // The offset is negative, so the y passed to TextOut is the centre plus half the text
            // height.
            int labelYOffset = -(lSampleTextSize.Height / 2);
            aGC.SelectPen(new UIFactory.Pen(UIFactory.Pen.PenStyle.SOLID, 1, aLabelFont.Color));
            aGC.SelectBrush(new UIFactory.Brush(UIFactory.Brush.BrushStyle.SOLID, aLabelFont.Color));
            aGC.TextOut((aGC.Width() / 2) - labelXOffset, (aGC.Height() / 2) - labelYOffset, lSampleText, 0.0f);
        }
    }
}
