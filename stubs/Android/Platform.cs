// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, renderer bases) and Rg.Plugins.Popup.Droid's PopupPageRenderer.
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Hosts a Xamarin.Forms Application: LoadApplication makes it Application.Current and shows its MainPage full screen;
    /// the activity's first OnStart starts the app.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.DescendantAdded += (s, e) =>
            {
                if (e.Element is Page p && p.Parent == application) HeadlessPlatform.ShowFullScreen(p);
                else HeadlessPlatform.Attach(e.Element, false); // raised for each added descendant
            };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) HeadlessPlatform.ShowFullScreen(application.MainPage); };
            // Pages shown over the app (popups, whose parent is the application) fill the window too.
            application.PageAppearing += (s, p) => { if (p.Parent == application && p != application.MainPage) HeadlessPlatform.ShowFullScreen(p); };
            HeadlessPlatform.ShowFullScreen(application.MainPage);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started) { _started = true; _application?.SendStart(); }
        }

        /// <summary>Back goes to the app's navigation first, like the platform: a page that handles it, else pop, else finish.</summary>
        public override void OnBackPressed()
        {
            var page = _application?.MainPage;
            if (page != null && page.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }
    }

    /// <summary>No renderer is made here (the platform is headless): renderers and their arguments keep the shape 004 compiles against.</summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected void SetNativeControl(TNativeView control) { Control = control; control.Parent = this; }
    }

    public class FormsEditText : EditText { public FormsEditText(Context context) : base(context) { } }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(new FormsEditText(Context));
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(new EditText(Context));
        }
    }

    public class CarouselViewRenderer : VisualElementRenderer<CarouselView> { public CarouselViewRenderer(Context context) : base(context) { } }
    public class FlyoutPageRenderer : VisualElementRenderer<FlyoutPage> { public FlyoutPageRenderer(Context context) : base(context) { } }
    public class PageRenderer : VisualElementRenderer<Page> { public PageRenderer(Context context) : base(context) { } }
}

namespace Rg.Plugins.Popup.Droid.Renderers
{
    /// <summary>Rg.Plugins.Popup's Android page renderer (the popup's full-window view).</summary>
    public class PopupPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public PopupPageRenderer(Context context) : base(context) { }

        public override void RequestLayout()
        {
            base.RequestLayout();
            ViewTreeObserver.DispatchOnGlobalLayout();
        }
    }
}
