using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;

using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using Xamarin.Essentials;

using Common.Models.Radar;
using Common.Models;
using Common.Models.Trace;
using Common.Services;
using Common;

using Prism.Navigation;
using Prism.Services;
using Prism;
using Prism.Ioc;

using TRM.Services;
using TRM.Models;

namespace TRM.PopupPages
{
    public partial class FilesPage : PopupPage
    {
        /// <summary>
        /// 現在のタブの種類
        /// </summary>
        private enum TabClass
        {
            /// <summary>ドライブ方向のタブ</summary>
            tdrTab, 
            /// <summary>データ種別(波形種別)のタブ</summary>
            trwTab, 
            /// <summary>出力フォーマットのタブ</summary>
            pdfTab };
    }
}
