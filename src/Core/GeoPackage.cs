/*
 * Reads a GeoPackage file into map overlays and writes chosen overlays out to a new one. Load
 * opens the database through mDatabase and turns each raster or vector table into its own overlay,
 * which reopens the same file by table name. Overlays that load are appended to mOverlayList,
 * grouped under the file name. Export is static: it filters the given overlays, creates the
 * database, and hands vectors and then rasters to their overlay classes, deleting the file if any
 * step after creation fails.
 */
using System;
using System.Text;
using System.Data;

using Mono.Data.Sqlite;

namespace WelvaZo.Core
{
	public class GeoPackage
	{
		public GeoPackage()
		{
			mDatabase    = new GeoPackageDatabase();
			mOverlayList = new OverlayList();
		}

		/// <summary>
		/// Returns true once any table has become an overlay, and stays true even if a later table
		/// throws or the user cancels, because overlays already added are kept in the list. If the
		/// database cannot be opened, nothing else runs and false is returned.
		/// </summary>
		public bool Load(string aFilename)
		{
			bool lNewLayersLoaded = false;
			if ( mDatabase.Open(aFilename) )
			{
				IProgressReporter lPr = Map.Instance.CreateProgressReporter();
				lPr.SetTitle(String.Format(Localization.GetString("core_fmt_loading"), FileSysUtils.GetFileName(aFilename)));
				try
				{
					GeoPackageDatabase.TableInfoList lTableList = new WelvaZo.Core.GeoPackageDatabase.TableInfoList();
					if ( !mDatabase.GetTableList(lTableList) )
						throw new Exception(Localization.GetString("core_could_not_get_table_list"));

					if ( lTableList.IsEmpty() )
					{
						string lMessage = String.Format(Localization.GetString("core_fmt_no_tables_found"),aFilename);
						Map.Instance.ShowMessageDlg("", lMessage);
						throw new Exception(Localization.GetString("core_no_table_data_found"));
					}

					lPr.SetRange(0, lTableList.Count);
					bool lProjectionFailedForOneOrMoreLayers = false;
					// Tables that are neither raster nor vector leave lNewOverlay null and are
					// skipped, but they still advance the progress count.
					foreach ( GeoPackageDatabase.TableInfo lTableInfo in lTableList )
					{
						if ( lPr.IsCancelRequested() )
							throw new Exception(Localization.GetString("core_cancel"));
						lPr.IncrementProgress(1);

						GeographicOverlay lNewOverlay = null;
						switch ( lTableInfo.mType )
						{
						case GeoPackageDatabase.TableGeometryType.Raster: 
							{
								GeoPackageRasterOverlay lNewRasterOverlay = new GeoPackageRasterOverlay(aFilename);
								lNewRasterOverlay.SetTableName(lTableInfo.mName);
								lNewOverlay = lNewRasterOverlay;
								break;
							}
						case GeoPackageDatabase.TableGeometryType.Vector: 
							{
								GeoPackageVectorOverlay lNewVectorOverlay = new GeoPackageVectorOverlay(aFilename);
								lNewVectorOverlay.SetTableName(lTableInfo.mName);
								lNewOverlay = lNewVectorOverlay;
								break;
							}
						}

						if ( lNewOverlay != null )
						{
							if ( lNewOverlay.Load() )
							{
								lNewOverlay.SetGroupName(aFilename);
								mOverlayList.Add(lNewOverlay);
								lNewLayersLoaded = true;
							}
							else
							{
								// A layer that fails to load is dropped and only its projection
								// failure is remembered, so a single summary dialog follows the
								// loop instead of one per layer.
								lProjectionFailedForOneOrMoreLayers |= lNewOverlay.IsFailLoadProjection();
							}
						}

					}

					// This checks the whole list, so overlays kept from an earlier Load on this
					// instance suppress the message.
					if ( mOverlayList.Count == 0 )
					{
						string lMessage = String.Format(Localization.GetString("core_fmt_no_data_could_be_loaded"),aFilename);
						Map.Instance.ShowMessageDlg("", lMessage);
					}

					if ( lProjectionFailedForOneOrMoreLayers )
					{
						Map.Instance.ShowMessageDlg(Localization.GetString("core_load_error"), Localization.GetString("core_layers_not_loaded_projection"));
					}
				}
				catch(Exception e)
				{
					// Cancellation, an empty table list and table-list errors all arrive here as
					// exceptions; the database and progress reporter are still closed below.
					string lMsg = String.Format("Error loading GeoPackage '{0}'", aFilename);
					exc.ReportException(e,lMsg);
				}

				mDatabase.Close();
				lPr.Close();
			}

			return lNewLayersLoaded;
		}

		public OverlayList GetOverlayList()
		{
			return mOverlayList;
		}

		/// <summary>
		/// Returns false without creating a file when the global projection is mesh based or
		/// nothing qualifies; once CreateDatabase succeeds, any export failure deletes the file.
		/// </summary>
		public static bool Export(string aFilename, GeoPackageExportOptions aOptions, OverlayList aOverlayList, Rectangle2Dd aExportBounds)
		{
			if ( CoordinateTransforms.GlobalProjection.IsMeshBasedProjection() )
			{
				exc.Assert(false);
				return false;
			}

			VectorOverlayList lExportedVectors = new VectorOverlayList();
			RasterOverlayList lExportedRasters = new RasterOverlayList();
			
			foreach ( GeographicOverlay lOverlay in aOverlayList )
			{
				if ( lOverlay.IsVectorOverlay() )
				{
					VectorOverlay lVectorOverlay = lOverlay as VectorOverlay;
					if ( !lVectorOverlay.IsEmpty() )
						lExportedVectors.Add(lVectorOverlay);
				}
				else if ( lOverlay.IsRasterOverlay() )
				{
					RasterOverlay lRasterOverlay = lOverlay as RasterOverlay;
					// Online rasters and empty layers are left out, so a list holding only those
					// exports nothing.
					if ( !lRasterOverlay.IsEmptyRaster() && !lRasterOverlay.IsOnlineRasterOverlay() )
						lExportedRasters.Add(lRasterOverlay);
				}
			}

			// check that the overlays being exporting are not all empty
			if ( lExportedVectors.IsEmpty() && lExportedRasters.IsEmpty() )
			{
				Map.Instance.ShowMessageDlg("", Localization.GetString("core_no_data_to_export"));
				return false;
			}

			if ( !GeoPackageDatabase.CreateDatabase(aFilename) )
				return false;

			// export layers
			IProgressReporter lPr = Map.Instance.CreateProgressReporter();
			lPr.SetTitle(String.Format(Localization.GetString("core_fmt_exporting"), FileSysUtils.GetFileName(aFilename)));

			lPr.SetRange(0, lExportedVectors.Count  + lExportedRasters.Count);
			bool lSuccess = false;
			try
			{
				if ( !lExportedVectors.IsEmpty() && !GeoPackageVectorOverlay.Export(aFilename, aOptions, lExportedVectors, aExportBounds) )
					throw new Exception("Vector Overlay Export Failed");

				// Cancel is checked only between the vector and raster passes, and each pass runs
				// to completion.
				if ( lPr.IsCancelRequested() )
					throw new Exception("Cancel");
				// Progress jumps by the vector count: with 3 vectors and 2 rasters the range is 0
				// to 5 and the position becomes 3 here.
				lPr.SetProgress(lExportedVectors.Count);

				if ( !lExportedRasters.IsEmpty() && !GeoPackageRasterOverlay.Export(aFilename, aOptions, lExportedRasters, aExportBounds) )
					throw new Exception("Raster Overlay Export Failed");

				lSuccess = true;
			}
			catch
			{ // fall through
			}

			lPr.Close();

			if ( !lSuccess )
				FileSysUtils.DeleteFile(aFilename);

			return lSuccess;
		}

		private GeoPackageDatabase mDatabase;
		private OverlayList        mOverlayList;
	}
}
