/*
 * Builds a popup menu whose construction depends on the platform. On UWP and macOS the constructor
 * turns each MenuClass entry into a tappable row (an icon glyph plus its name) inside MainView and
 * offsets the frame using the first entry's Id. On iOS and Android it instead sets up FileMenu as
 * a sheet that slides in and out from the bottom, using a theme background. Whenever the page size
 * changes, OnSizeAllocated recomputes MainFrame's side margins for phones and tablets, and a
 * selection in MenuCollection disables it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomMenuPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated; both start at 0, so the first real allocation always
        /// counts as a change.
        /// </summary>
        double _Width;
        double _Height;
        
        /// <summary>
        /// Default Constructer
        /// </summary>
        public CustomMenuPage(List<MenuClass> menuList)
        {
            InitializeComponent();

            // WindowsPlatform
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                // On desktop the horizontal offset steps 52 units per Id, plus 5, so an Id of 2
                // gives 2 * 52 + 5 = 109. An empty menuList throws here.
                int leftDistance = menuList[0].Id * 52 + 5;

                // This two-value Thickness applies leftDistance to both the left and right sides
                // and 30 to both the top and bottom.
                MainUWPFrame.Margin = new Thickness(leftDistance , 30);
                MainView.Spacing = 0;

                // Data Load
                for (int i = 0; i < menuList.Count; i++)
                {
                    // Layout
                    StackLayout stack = new StackLayout
                    {
                        Padding = new Thickness(10,10),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    };

                    // Icon
                    Label icon = new Label
                    {
                        Margin = new Thickness(5,0,10,0),
                        FontSize = 18 ,
                        FontFamily = "TrweIcon" ,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Text = menuList[i].Icon
                    };

                    // Text
                    Label text = new Label
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Text = menuList[i].Name,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 14 
                    };

                    // Add
                    stack.Children.Add(icon);
                    stack.Children.Add(text);

                    // Add Gesture
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // Tapping a row runs that entry's ClickEvent command. The AutomationId on the
                    // row lets UI automation find it.
                    tapGestureRecognizer.Command = menuList[i].ClickEvent ;
                    stack.AutomationId = menuList[i].AutomationId;
                    stack.GestureRecognizers.Add(tapGestureRecognizer);
                    
                    // add view
                    MainView.Children.Add(stack);
                    // On desktop FileMenu is left transparent, while mobile uses the PopupBgColor
                    // resource below.
                    FileMenu.BackgroundColor = Color.Transparent ;
                }
            }
            else
            {
                // Window Setting
                if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                {
                    BackgroundColor = Color.Transparent;                                                                    // MakeBackGroundTranasparent
                }

                if (Device.RuntimePlatform == "iOS")
                {
                    HasSystemPadding = false ;                                                                               // iOS 겹침 방지
                }

                // Android gets 250 and iOS gets 270.
                FileMenu.HeightRequest = Device.RuntimePlatform == "Android" ? 250 : 270 ;

                // Animation 
                FileMenu.Animation = new Fenberio.TraceViewer.CustomRenderer.SystemDialogAnimation
                {
                    DurationIn = 200,
                    DurationOut = 200,
                    PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom ,
                    PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom
                };

                FileMenu.BackgroundColor = (Color) Application.Current.Resources["PopupBgColor"];
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                // Polls IsVisible every 50 ms on a worker thread, so OnAppearing finishes only
                // once the page is visible. If the page never becomes visible, the loop never
                // ends.
                await Task.Run(() => { while (!IsVisible) { Task.Delay(50).Wait(); } });
            }
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The new size is passed on to DeviceUtil before the margin update, which is queued to
            // the main thread.
            DeviceUtil.ChangeStatusProperty(width, height);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Margins are recomputed only when the size actually differs from the cached one,
                // so repeated allocations of the same size cost nothing.
                if (width != _Width || height != _Height)
                {
                    _Width = width;
                    _Height = height;

                    bool IsPortrait = _Height > _Width;
                    
                    // On small devices MainFrame keeps whatever margin it already has.
                    if (!DeviceUtil.IsASmallDevice())
                    {
                        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                        {
                            // A portrait phone uses the full width. A landscape phone is inset by
                            // 64 on each side. The -30 bottom margin is applied in both cases.
                            MainFrame.Margin = IsPortrait? new Thickness(0,0,0,-30) : new Thickness(64,0,64,-30)  ;
                        }
                        else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                        {
                            // On a tablet each side is inset by a sixth of the width, so a width
                            // of 1200 leaves 800 in the middle.
                            MainFrame.Margin = new Thickness(_Width/6,0,_Width/6,-30) ;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 선택하면 IsEnable False
        /// </summary>
        private void MenuCollectionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MenuCollection.IsEnabled = false ;
        }
    }
}
