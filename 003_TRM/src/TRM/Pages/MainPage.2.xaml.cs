using System.Resources;
using TRM.ViewModels;
using TRM.ViewModels.TraceViewModels;
using TRM.ViewModels.TraceViewModels.TraceFormViewModels;
using TRM.Views;
using TRMPlugin.Enums;
using TRMPlugin.Exceptions;
using TRMPlugin.Models;
using TRMPlugin.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.Pages
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Tab identifiers for the main page; the explicit values fix each tab's position, so
        /// reordering members changes which tab an index selects.
        /// </summary>
        private enum TabClass
        {
            traceTab = 0,
            eventTab = 1,
            maximizeMinimizeTab = 2,
            addTab = 3,
        }
    }
}
