#if __ANDROID__
using System;

using Android.Net;
using WelvaZo.Core;

namespace WelvaZo.Droid
{
    internal class PlatformCallbackAndroid : IPlatformCallback
    {
        private readonly bool mIsHighRes;

        public PlatformCallbackAndroid()
        {
            Core.exc.Assert(MainActivity.Instance != null);
            float xdpi = MainActivity.Instance.Resources.DisplayMetrics.Xdpi;
            float densityDpi = (int)MainActivity.Instance.Resources.DisplayMetrics.DensityDpi;
            if ((xdpi < 80) && (densityDpi > 320))
            {
                xdpi = (int)MainActivity.Instance.Resources.DisplayMetrics.DensityDpi;
            }
            mIsHighRes = xdpi > 320;
        }

        public override bool IsHighResAndroidDevice()
        {
            return mIsHighRes;
        }

        public override string GetAndroidInternalStoragePath()
        {
            return MainActivity.Instance.GetInternalStoragePath();
        }

        public override string GetAndroidExternalStoragePath()
        {
            return MainActivity.Instance.GetExternalStoragePath();
        }
        
        public override bool IsDarkMode()
        {
        	return MainActivity.Instance.IsDarkMode();
        }

        public override IGraphicsContext CreateGraphicsContext(int aWidth, int aHeight)
        {
            return new Droid.GraphicsContextAndroid(aWidth,aHeight);
        }

        public override IProgressReporter CreateProgressReporter()
        {
            IProgressReporter reporter = null;
            System.Threading.AutoResetEvent completeEvent = new System.Threading.AutoResetEvent(false);
            MainActivity.Instance.RunOnUiThread(new Action(() => 
                {
	                reporter = new ProgressReporterView();
	                completeEvent.Set();
	            })
            );
            completeEvent.WaitOne();
            return reporter;
        }

	    public override bool LoadImage(string aFilename, ref Core.Bitmap aImage)
	    {
	        return ImageUtils.LoadImage(aFilename,ref aImage);
	    }
	    
        public override void IncrementalRedraw(IGraphicsContext aGC)
        {
            if (MainActivity.Instance.MainView != null)
            {
                var gc = aGC as Droid.GraphicsContextAndroid;
                MainActivity.Instance.MainView.IncrementalRedraw(gc);
            }
        }

        public override void ShowMessageDlg(string aTitle, string aMsg)
        {
            MainActivity.Instance.RunOnUiThread(new Action(() =>
                {
                    MessageDialog msgDlg = new MessageDialog(aTitle,aMsg,MessageDialog.Type.OK);
                    msgDlg.Show();
                })
            );
        }

        public override void ShowFeatureEditDlg(Core.Feature aFeature,Core.VectorOverlay aNewFeatureOverlay)
        {
            MainActivity.Instance.RunOnUiThread(new Action(() =>
            {
            	MainActivity.Instance.ShowFeatureEditDlg(aFeature,aNewFeatureOverlay);
            }));
        }
        
        public override void OnActiveControllerChanged()
        {
    		MainActivity.Instance.RunOnUiThread(new Action(() =>
    		{
        		MainActivity.Instance.UpdateButtons();
    		}));
  	 	}
  	 	
  	 	public override void OnProModuleStatusChanged()
  	 	{
            if (MainActivity.Instance.MainView != null)
            {
                MainActivity.Instance.RunOnUiThread(new Action(() =>
                {
                		MainActivity.Instance.MainView.RedrawStartView();

                    MainActivity.Instance.MainView.ShowPurchaseProModuleAd();
                }));
            }
  	 	}

        public override void OnAdvancedGpsNmeaSentence(string aSentence)
        {
            MainActivity.Instance.RunOnUiThread(new Action(() =>
            {
            	MainActivity.Instance.OnAdvancedGpsNmeaSentence(aSentence);
            }));
        }

        public override void OnAdvancedGpsLocationUpdate(Core.GpsLocation aLocation)
        {
            MainActivity.Instance.RunOnUiThread(new Action(() =>
            {
            	MainActivity.Instance.OnAdvancedGpsLocationUpdate(aLocation);
            }));
        }

        public override void OnAdvancedGpsHeadingUpdate(float aHeadingTrueNorthDeg)
        {
            MainActivity.Instance.RunOnUiThread(new Action(() =>
            {
            	MainActivity.Instance.OnAdvancedGpsHeadingUpdate(aHeadingTrueNorthDeg);
            }));
        }
        
        
    }
}
#endif
