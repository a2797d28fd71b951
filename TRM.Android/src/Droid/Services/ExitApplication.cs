/*
 * Android exit service: ExitApplication kills this app's own process outright, while
 * FinishActivity closes the main activity and every activity below it in its task.
 */
using Android.App;
using Android.OS;
using Common.DependencyServiceInterfaces;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Droid.Services.ExitApplication))]
namespace TRM.Droid.Services
{
    public class ExitApplication : IExitApplication
    {
        void IExitApplication.ExitApplication()
        {
            Process.KillProcess(Process.MyPid());
        }

        void IExitApplication.FinishActivity()
        {
            MainActivity.Instance.FinishAffinity();
        }
    }
}
