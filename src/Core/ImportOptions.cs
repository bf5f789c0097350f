using System.Data.Common;

namespace WelvaZo.Core
{
	/// <summary>
	/// Overlay import options base class.
	/// </summary>
	/// <remarks>
	/// <para>The base class has no functionality.  This is sub-classed to provide
	/// for importing each supported media type.</para>
	/// </remarks>
	public class ImportOptions
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ImportOptions()
		{
		}
	}

	/// <summary>
	/// GeoPDF import options container class.
	/// </summary>
	public class GeoPDFImportOptions : ImportOptions
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public GeoPDFImportOptions()
		{
			// Both lists start empty and the page is 1-based, so page 1 is the first page.
			mPageInfoList = new GeoPDF.PageInfoList();
			mContentGroupInfoList = new GeoPDF.ContentGroupInfoList();
			mPageNumber = 1;

			mLoadSeparateLayers = false;
			mLoadAsVector = false;
			
			// A render DPI of 0 goes with mUserSelectedDPI false, meaning no DPI has been chosen
			// by the user yet.
			mUserSelectedDPI = false;
			mRenderDPI = 0;
		}

		public GeoPDF.PageInfoList mPageInfoList;
		public GeoPDF.ContentGroupInfoList mContentGroupInfoList;
		public int mPageNumber; // first page = 1

		public bool mLoadSeparateLayers;
		public bool mLoadAsVector;
		public bool mUserSelectedDPI;
		public int mRenderDPI;
	} 
}
