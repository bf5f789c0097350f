using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware.Display;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace WelvaZo.Core
{
	/// <summary>
	/// Base class for a graphics context that can be drawn into and then drawn to the screen or
	/// into a Bitmap
	/// </summary>
	public abstract class IGraphicsContext : IDisposable
	{
      protected int mWidth;
      protected int mHeight;

      /// <summary>
      /// Subclasses must make Dispose safe to call twice, because the finalizer also calls it even
      /// after an explicit dispose.
      /// </summary>
      public abstract void Dispose();

      /// <summary>
      /// Converts our graphics context to a bitmap object
      /// </summary>
      /// <returns>This graphics context in the form of a Bitmap</returns>
      public abstract Bitmap ToBitmap();

      /// <summary>
      /// Sets the background color of the graphics context, returning the old background color
      /// </summary>
      /// <param name="aColor">Color to set the background to</param>
      /// <returns>Old Background Color</returns>
      public abstract Color SetBkColor(Color aColor);

      /// <summary>
      /// Used to specify whether or not to fill in the background
      /// </summary>
      public enum BkMode { OPAQUE, TRANSPARENT }

      /// <summary>
      /// Sets the background mode, returning the old MODE.
      /// </summary>
      /// <param name="aMode">SetBkMode(BkMode.OPAQUE) if the background should be filled, SetBkMode(BkMode.TRANSPARENT) if not</param>
      /// <returns>Old background mode</returns>
      public abstract BkMode SetBkMode(BkMode aMode);

      /// <summary>
      /// A simple pen class
      /// </summary>
      public class Pen
      {
         /// <summary>
         /// Default constructor, a solid 1 pixel wide black pen
         /// </summary>
         public Pen()
         {
            Style = PenStyle.PS_SOLID;
            Width = 1;
            Color = Color.Black;
            UseFlatEndCaps = false;
         }

         /// <summary>
         /// Constructs a pen with the specified style, width and color
         /// </summary>
         /// <param name="aStyle"></param>
         /// <param name="aWidth"></param>
         /// <param name="aColor"></param>
         public Pen(PenStyle aStyle, int aWidth, Color aColor)
         {
            Style = aStyle;
            Width = aWidth;
            Color = aColor;
            UseFlatEndCaps = false;
         }

         // Width always represents a device pixel (not a logical point)

         /// <summary>
         /// Style of our pen
         /// </summary>
         public PenStyle Style { get; set; }
         /// <summary>
         /// Width in pixels of our pen
         /// </summary>
         public int Width { get; set; }
         /// <summary>
         /// Color of our pen
         /// </summary>
         public Color Color { get; set; }

         /// <summary>
         /// Dashing state of the pen
         /// </summary>
         public enum PenStyle { PS_SOLID = 0, PS_DASH = 1, PS_DOT = 2, PS_DASHDOT = 3, PS_DASHDOTDOT = 4, PS_NULL = 5 }

         /// <summary>
         /// When true, line ends are flat rather than rounded or square. Every constructor sets it
         /// to false.
         /// </summary>
         public bool UseFlatEndCaps { get; set; }
      }

      /// <summary>
      /// Sets the pen to use in drawing
      /// </summary>
      /// <param name="aPen">Pen to select</param>
      public abstract void SelectPen(Pen aPen);
      /// <summary>
      /// Sets the pen to use in drawing
      /// </summary>
      /// <param name="aPen">Pen to select</param>
      public abstract void SelectPen(UIFactory.Pen aPen);

      /// <summary>
      /// A simople brush class
      /// </summary>
      public class Brush
      {
         /// <summary>
         /// Constructs a brush with a specified style and color
         /// </summary>
         /// <param name="aStyle"></param>
         /// <param name="aColor"></param>
         public Brush(BrushStyle aStyle, Color aColor)
         {
            Style = aStyle;
            Color = aColor;
         }

         // Style and color of our brush
         public BrushStyle Style { get; set; }
         public Color Color { get; set; }

         /// <summary>
         /// Brush stypes
         /// </summary>
         public enum BrushStyle
         {
            /// <summary>
            /// The hatch styles follow GDI naming.
            /// </summary>
            BS_SOLID, BS_NULL, BS_BDIAGONAL, BS_CROSS, BS_DIAGCROSS, BS_FDIAGONAL, BS_HORIZONTAL, BS_VERTICAL
         };
      }

      /// <summary>
      /// Sets the brush to use in drawing
      /// </summary>
      /// <param name="aBrush">Brush to select</param>
      public abstract void SelectBrush(Brush aBrush);
      /// <summary>
      /// Sets the brush to use in drawing
      /// </summary>
      /// <param name="aBrush">Brush to select</param>
      public abstract void SelectBrush(UIFactory.Brush aBrush);

      /// <summary>
      /// Moves the current drawing position
      /// </summary>
      /// <param name="aX">New X position in pixels</param>
      /// <param name="aY">New Y position in pixels</param>
      public abstract void MoveTo(int aX, int aY);
      /// <summary>
      /// Draws a line from the current position to the specified point using the selected Pen
      /// </summary>
      /// <param name="aX">X position in pixels to extend line to</param>
      /// <param name="aY">Y position in pixels to extend line to</param>
      public abstract void LineTo(int aX, int aY);

      /// <summary>
      /// Draws a filled polygon using the specified PointList (of Point2Ds), the selected Pen (to draw
      /// the outline), and the selected Brush (to fill the shape)
      /// </summary>
      /// <param name="aPoints">Polygon vertices</param>
      public abstract void Polygon(PointList2Di aPoints);

      /// <summary>
      /// Draws one or more filled polygons using the specified PointLists (of Point2Ds), the selected
      /// Pen (to draw the outline), and the selected Brush (to fill the shape)
      /// </summary>
      /// <param name="aPointLists">Array of polygon vertex arrays</param>
      public abstract void PolyPolygon(PointListList2Di aPointLists);

      /// <summary>
      /// Draws a polyline (or closed shape if aClosed is true) using the specified
      /// PointList (of Point2Ds) and the selected Pen
      /// </summary>
      /// <param name="aPoints">Line or shape vertices</param>
      /// <param name="aClosed">Where to connect first and last points of shape or not</param>
      public abstract void PolyLine(PointList2Di aPoints, bool closed);

      /// <summary>
      /// Draws on or more polylines(or closed shapes if aClosed is true) using the specified PointList (of Point2Ds)
      /// and the selected Pen
      /// </summary>
      /// <param name="aPointLists">Array of line or shape vertex arrays</param>
      /// <param name="aClosed">Where to connect first and last points of each shape or not</param>
      public abstract void PolyPolyLine(PointListList2Di aPointLists, bool aClosed);

      /// <summary>
      /// Draws a circle (outline with selected pen, fill with selected brush)
      /// </summary>
      /// <param name="aPoint">Center of circle</param>
      /// <param name="aRadius">Radius of circle</param>
      public abstract void Circle(Point2Di aPoint, int aRadius);

      /// <summary>
      /// Draws a rectangle (outline using the selected pen and fill using the selected brush)
      /// </summary>
      /// <param name="aRectangle">Rectangle to draw</param>
      public abstract void Rectangle(Rectangle2Di aRectangle);

      /// <summary>
      /// Draws a pie wedge in the given rectangle from the starting to the ending point
      /// </summary>
      /// <param name="aRect">Encompassing rectangle for wedge</param>
      /// <param name="aStart">Starting point for wedge</param>
      /// <param name="aEnd">End point for wedge</param>
      public abstract void Pie(Rectangle2Di aRect, Point2Di aStart, Point2Di aEnd);

      /// <summary>
      /// Finds the color of the pixel at the given pixel (relative to the upper left corner
      /// of the graphcs context)
      /// </summary>
      /// <param name="aX">X position of desired pixel</param>
      /// <param name="aY">Y position of desired pixel</param>
      /// <returns></returns>
      public abstract Color GetPixel(int aX, int aY);

      /// <summary>
      /// Sets the color of the pixel at the given coordinates (relative to the upper
      /// left corner of the graphics context) to aColor
      /// </summary>
      /// <param name="aX">X position of pixel to set</param>
      /// <param name="aY">Y position of pixel to set</param>
      /// <param name="aColor">Color to set pixel to</param>
      public abstract void SetPixel(int aX, int aY, Color aColor);

      /// <summary>
      /// Copies the specified Bitmap into this graphics context
      /// </summary>
      /// <param name="aX">X position relative to upper left of this graphics so that top left of the bitmap will be placed at</param>
      /// <param name="aY">Y position relative to upper left of this graphcs so that top left of the bitmap will be placed at</param>
      /// <param name="aWidth">Width of the region that will be copied from of the bitmap into this graphics context</param>
      /// <param name="aHeight">Height of the region that will be copied from of the bitmap into this graphics context</param>
      /// <param name="aBitmap">Source bitmap to copy from</param>
      /// <param name="aSrcX">Left edge of the region of the source bitmap to copy from</param>
      /// <param name="aSrcY">Top edge of the region of the source bitmap to copy from</param>
      /// <returns></returns>
      public abstract bool BitBlt(int aX, int aY, int aWidth, int aHeight, Bitmap aBitmap,
         int aSrcX = 0, int aSrcY = 0);

      /// <summary>
      /// Copies a row of 32-bit ARGB-encoded pixels in an integer array from that array onto the graphics context
      /// </summary>
      /// <param name="aRow">Row (relative to top) of graphics context to draw pixels on</param>
      /// <param name="aStartCol">Left column (relative to left) of graphics context to start drawing pixels at</param>
      /// <param name="aWidth">Number of columns to draw</param>
      /// <param name="aBuf">32 bit integer array containing encoded pixel colors</param>
      /// <returns></returns>
      public abstract bool BitBltRow(int aRow, int aStartCol, int aWidth, int[] aBuf);

      /// <summary>
      /// Draws text on the graphics context beginning at the given X and Y pixel positions relative to the
      /// top left corner of the graphics context
      /// </summary>
      /// <param name="aX">X position pixel to draw text at</param>
      /// <param name="aY">Y position pixel to draw text at</param>
      /// <param name="aText">Text to draw</param>
      /// <param name="aAngleDeg">Angle in degrees to draw text at</param>
      public abstract void TextOut(int aX, int aY,  string aText, float aAngleDeg = 0);

      /// <summary>
      /// Finds the size of the specified text as it would be drawn in this graphics context but not actually drawing
      /// any text
      /// </summary>
      /// <param name="aText">Text to measure</param>
      /// <returns>Width and height in pixels of the specified text</returns>
      public abstract Size2Di GetTextExtent(string aText);

      /// <summary>
      /// Constructs the graphics context, specifying the width and height
      /// </summary>
      /// <param name="aWidth">Width of graphics context as it will be drawn</param>
      /// <param name="aHeight">Height of the graphics context</param>
      public IGraphicsContext(int aWidth, int aHeight)
      {
         mWidth = aWidth;
         mHeight = aHeight;
      }

      /// <summary>
      /// The destructor makes sure we clean up this graphics context
      /// </summary>
      ~IGraphicsContext()
      {
         // This is a safety net for contexts that were never disposed explicitly.
         Dispose();
      }

      /// <summary>
      /// The width of the graphics
      /// </summary>
      /// <returns></returns>
      public int Width()
      {
         return mWidth;
      }

      /// <summary>
      /// The height of the graphics
      /// </summary>
      /// <returns></returns>
      public int Height()
      {
         return mHeight;
      }
	}
}
