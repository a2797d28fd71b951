/*
 * Android location service that reports whether location can be used and opens the system location
 * settings screen. GpsStatus counts location as on when the GPS provider is enabled or, failing
 * that, when location is enabled at all. Any exception from the second check is logged through
 * LogUtil and reported as off. OpenSettings likewise logs a failure and returns false instead of
 * throwing.
 */
using Android.App;
using Android.OS;
using Common.DependencyServiceInterfaces;
using System;
using Android.Locations;
using Android.Provider;
using Android.Content;
using System.Collections.Generic;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Droid.Services.GpsService))]
namespace TRM.Droid.Services
{
    public class GpsService : IGpsService
    {
        public bool GpsStatus()
        {
            var locMgr = (LocationManager)global::Android.App.Application.Context.GetSystemService(Context.LocationService);

            // First we try basic check from LocationManager
            if (locMgr.IsProviderEnabled(LocationManager.GpsProvider))
                return true;

            // Reached only when the GPS provider is off; true here means location is enabled even
            // though GPS itself is not.
            try
            {
                // then we check whether location is enabled at all
                if (locMgr.IsLocationEnabled)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                #region Log
                // The failure becomes a LogDataModel with a title, a timestamp and two key/value
                // entries, stored by LogUtil.AddLog; the method then falls through to return
                // false.
                LogDataModel logData = new LogDataModel();
                logData.LogTitle = "Get GPS Status Error";
                logData.LogDate = DateTime.Now;
                List<Logs> logs = new List<Logs>
                {
                    new Logs { Key = "Status:", Value = "Failed" , StatusId = 401 },
                    new Logs { Key = "Exception:", Value = ex.Message , StatusId = 401 },
                };

                logData.Logs = logs;
                LogUtil.AddLog(logData);
                #endregion
            }

            return false;
        }

        //https://developer.android.com/reference/android/provider/Settings.html#ACTION_LOCATION_SOURCE_SETTINGS
        public bool OpenSettings()
        {
            try
            {
                var myIntent = new Intent(global::Android.Provider.Settings.ActionLocationSourceSettings);

                // Android requires the NewTask flag to start an activity from the application
                // context rather than from an activity.
                myIntent.AddFlags(ActivityFlags.NewTask);

                global::Android.App.Application.Context.StartActivity(myIntent);

                return true;
            }
            catch (Exception ex)
            {
                #region Log
                LogDataModel logData = new LogDataModel();
                logData.LogTitle = "Open Location Settings";
                logData.LogDate = DateTime.Now;
                List<Logs> logs = new List<Logs>
                {
                    new Logs { Key = "Status:", Value = "Failed" , StatusId = 401 },
                    new Logs { Key = "Exception:", Value = ex.Message , StatusId = 401 },
                };

                logData.Logs = logs;
                LogUtil.AddLog(logData);
                #endregion
            }

            return false;
        }
    }
}
