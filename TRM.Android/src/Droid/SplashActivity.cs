using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;

namespace TRM.Droid
{
    /// <summary>
    /// NoHistory drops this screen once MainActivity starts, so back navigation never returns to
    /// the splash.
    /// </summary>
    [Activity(Label ="TRWe"
    , Theme = "@style/SplashTheme"
    , MainLauncher = false
    , NoHistory = true
    , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
    )]
    public class SplashActivity : Activity
    {
        static int _startups;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await SimulateStartup();
        }

        // Simulates background work that happens behind the splash screen
        async Task SimulateStartup()
        {
            // The delay restarts each time the screen resumes; StartActivity runs only after the
            // latest one completes.
            var startup = ++_startups;
            await Task.Delay(TimeSpan.FromSeconds(3));
            if (startup == _startups)
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }

        /// <summary>
        /// Empty override keeps back from dismissing the splash during the delay.
        /// </summary>
        public override void OnBackPressed() { }
    }
}
