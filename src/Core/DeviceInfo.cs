/*
 * Reads identifying details of the Android device: an ID chosen by API level, a
 * manufacturer-plus-model string, a name from the Bluetooth adapter, and the OS release with its
 * API number.
 */
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Bluetooth;

namespace WelvaZo.Core
{
   public static class DeviceInfo
   {
      public static string GetDeviceID()
      {
         string device_id;
         // Below API 29 (Q) the hardware serial is used. From Q on, the Secure Android ID is read
         // instead.
         if (BuildVersionCodes.Q > Build.VERSION.SdkInt)
         {
            device_id = Build.Serial;
         }
         else
         {
            device_id = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
         }
         return device_id;
      }

      public static string GetDeviceModel()
      {
         return string.Format("{0} {1}", Build.Manufacturer, Build.Model);
      }

      public static string GetDeviceName()
      {
         try
         {
            return BluetoothAdapter.DefaultAdapter.Name;
         }
         catch
         {
            // Any failure reading the adapter name falls back to the model string.
            return GetDeviceModel();
         }
      }

      public static string GetDeviceOSVersion()
      {
         return string.Format("{0} - API {1}", Build.VERSION.Release, (int)Build.VERSION.SdkInt);
      }
   }
}
