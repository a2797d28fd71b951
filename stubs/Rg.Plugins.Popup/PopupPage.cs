// Stand-in for Rg.Plugins.Popup: the popup page base class.
using System;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty HasKeyboardOffsetProperty =
            BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        /// <summary>
        /// Nothing here raises this event or reads CloseWhenBackgroundIsClicked, so a background
        /// tap neither notifies nor closes the popup, unlike in the package.
        /// </summary>
        public event EventHandler BackgroundClicked;

        public PopupPage()
        {
            BackgroundColor = Color.FromHex("#80000000");
        }

        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool HasKeyboardOffset { get => (bool)GetValue(HasKeyboardOffsetProperty); set => SetValue(HasKeyboardOffsetProperty, value); }
        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }

        // A popup does not handle back itself: false lets the popup service close it.
        protected override bool OnBackButtonPressed() => false;
    }
}
