using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Class that holds a list of GeographicOverlay layers.
	/// </summary>
	/// <remarks>
	/// <para>The base list class can hold multiple overlays of any type.  The class also provides
	/// some functionality for working with multiple layers, such as getting the union of the bounding
	/// rectangles of all layers.</para>
	/// <para>In most cases the derived RasterOverlayList or VectorOverlayList classes will be used instead,
	/// as they provide type safety as they only allow you to store layers of their respective type.</para>
	/// </remarks>
	public class OverlayListBase<T> : ListEx<T>
	{
		/// <summary>
		/// Empty constructor.
		/// </summary>
		public OverlayListBase()
			: base()
		{
		}

		/// <summary>
		/// This constructor specifies the initial capacity for the collection.
		/// </summary>
		/// <param name="aCapacity">Initial capacity to use to size the list.</param>
		public OverlayListBase(int aCapacity)
			: base(aCapacity)
		{
		}

		/// <summary>
		///  This counts the number of layers that are valid vector layers. Feature template
		///  layers are counted if requested.
		/// </summary>
		/// <param name="aIncludeTemplates">True to count feature template layers.</param>
		/// <returns>Number of vector layers.</returns>
		public UInt32 GetNumVectorLayers(bool aIncludeTemplates = false)
		{
			UInt32 layerCount = 0;

			foreach (var v in this)
			{
				// Items that are not GeographicOverlay are skipped in every count below.
				var og = v as GeographicOverlay;
				if ((og != null) && og.IsVectorOverlay())
				{
					// Template layers are vector layers too, so they are left out unless asked
					// for.
					if (og.IsFeatureTemplateOverlay() == true)
					{
						if (aIncludeTemplates == true)
						{
							layerCount++;
						}
					}
					else
					{
						layerCount++;
					}
				}
			}

			return layerCount;
		}

		/// <summary>
		/// This counts the number of layers that are valid Raster Layers. Vertical
		/// layers are counted if requested.
		/// </summary>
		/// <param name="aIncludeVertical">True to count vertical layers.</param>
		/// <returns>Number of raster layers.</returns>
		public UInt32 GetNumRasterLayers(bool aIncludeVertical = false)
		{
			UInt32 layerCount = 0;

			foreach (var v in this)
			{
				var og = v as GeographicOverlay;
				if ((og != null) && og.IsRasterOverlay())
				{
					// The cast holds because IsRasterOverlay is checked first; vertical layers are
					// counted only on request.
					if (((RasterOverlay)og).IsVertical())
					{
						if (aIncludeVertical == true)
						{
							layerCount++;
						}
					}
					else
					{
						layerCount++;
					}
				}
			}

			return layerCount;
		}

		/// <summary>
		/// This counts the number of layers that are valid Vertical Grid Layers. 
		/// </summary>
		/// <returns>Number of layers.</returns>
		public UInt32 GetNumGridLayers()
		{
			UInt32 layerCount = 0;

			foreach (var v in this)
			{
				var og = v as GeographicOverlay;
				// Only vertical rasters count here, the set GetNumRasterLayers leaves out by
				// default.
				if ((og != null) && og.IsRasterOverlay())
				{
					if (((RasterOverlay)og).IsVertical())
					{
						layerCount++;
					}
				}
			}

			return layerCount;
		}

		/// <summary>
		/// This counts the number of layers that are valid Template Layers. 
		/// </summary>
		/// <returns>Number of layers.</returns>
		public UInt32 GetNumTemplateLayers()
		{
			UInt32 layerCount = 0;

			foreach (var v in this)
			{
				var og = v as GeographicOverlay;
				if ((og != null) && og.IsFeatureTemplateOverlay())
				{
					layerCount++;
				}
			}

			return layerCount;
		}

		/// <summary>
		/// This function goes through the entire list of GeographicOverlay and returns the union of their bounding rectangles.
		/// </summary>
		/// <param name="aIncludeHidden">True to include non-visible layers (including those below the visibility threshold).</param>
		/// <returns>Rectangle2Dd that covers all layers.</returns>
		/// <remarks>
		/// <para>The rectangle is returned in Global projection units (Lat/Lon WGS84 world datum).</para>
		/// </remarks>
		public Rectangle2Dd GetGlobalBoundingRect(bool aIncludeHidden, bool aIncludeLiveOnlineLayers = true)
		{
			var ret = new Rectangle2Dd();
			// The first match seeds the result so an empty default rectangle never enters the
			// union; with no match an empty rectangle is returned.
			var isFirst = true;

			foreach (var v in this)
			{
				var og = v as GeographicOverlay;
				if ((og != null) && (!og.IsEmpty()))
				{
					if ((true == aIncludeHidden) || (false == og.IsHidden()))
					{
						// Templates with no features have no extent and are skipped.
						if ((og.IsFeatureTemplateOverlay() == false) || (((FeatureTemplateOverlay)og).HasFeatures()))
						{
							// Live online layers are left out on request, but saved online sources
							// still count.
							if ((aIncludeLiveOnlineLayers == true) || (og.IsOnlineRasterOverlay() == false) || ((((OnlineRasterOverlay)og).GetSource().mSubType == OnlineDataSource.SubType.Saved)))
							{
								// Online layers that still need a login are left out whatever the
								// flags.
								if ((og.IsOnlineRasterOverlay() == false) || (((OnlineRasterOverlay)og).IsLoginNeeded() == false))
								{
									var bounds = og.GetGlobalBoundingRect();
									if (isFirst != false)
									{
										ret = bounds;
										isFirst = false;
									}
									else
										ret.UnionWith(bounds);
								}
							}
						}
					}
				}
			}

			return ret;
		}
	}

	/// <summary>
	/// Class to handle a list of GeographicOverlay layers.
	/// </summary>
	public class OverlayList : OverlayListBase<GeographicOverlay>
	{

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public OverlayList()
			: base()
		{
		}

		/// <summary>
		/// This constructor specifies the initial capacity for the collection.
		/// </summary>
		/// <param name="aCapacity">Initial capacity to use to size the list.</param>
		public OverlayList(int aCapacity)
			: base(aCapacity)
		{
		}
	}

	/// <summary>
	/// Class to handle a list of RasterOverlay layers.
	/// </summary>
	public class RasterOverlayList : OverlayListBase<RasterOverlay>
	{

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public RasterOverlayList()
			: base()
		{
		}

		/// <summary>
		/// This constructor specifies the initial capacity for the collection.
		/// </summary>
		/// <param name="aCapacity">Initial capacity to use to size the list.</param>
		public RasterOverlayList(int aCapacity)
			: base(aCapacity)
		{
		}
	}

	/// <summary>
	/// Class to handle a list of VectorOverlay layers.
	/// </summary>
	public class VectorOverlayList : OverlayListBase<VectorOverlay>
	{

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public VectorOverlayList()
			: base()
		{
		}

		/// <summary>
		/// This constructor specifies the initial capacity for the collection.
		/// </summary>
		/// <param name="aCapacity">Initial capacity to use to size the list.</param>
		public VectorOverlayList(int aCapacity)
			: base(aCapacity)
		{
		}
	}

	/// <summary>
	/// Class to handle a list of OnlineRasterOverlay layers.
	/// </summary>
	public class OnlineRasterOverlayList : OverlayListBase<OnlineRasterOverlay>
	{
		/// <summary>
		/// Empty constructor.
		/// </summary>
		public OnlineRasterOverlayList()
			: base()
		{
		}

		/// <summary>
		/// This constructor specifies the initial capacity for the collection.
		/// </summary>
		/// <param name="aCapacity">Initial capacity to use to size the list.</param>
		public OnlineRasterOverlayList(int aCapacity)
			: base(aCapacity)
		{
		}
	}
}
