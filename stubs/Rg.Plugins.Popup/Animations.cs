// Stand-in for Rg.Plugins.Popup: popup animations; headless they jump straight to the end state.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Bottom }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public abstract class BaseAnimation : IPopupAnimation
    {
        /// <summary>
        /// Nothing here reads either duration, because these animations take no time; in the
        /// package they set how long the in and out animations run.
        /// </summary>
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public abstract void Preparing(View content, PopupPage page);
        public abstract void Disposing(View content, PopupPage page);
        public abstract Task Appearing(View content, PopupPage page);
        public abstract Task Disappearing(View content, PopupPage page);
    }

    public class FadeAnimation : BaseAnimation
    {
        public override void Preparing(View content, PopupPage page) => page.Opacity = 0;
        public override void Disposing(View content, PopupPage page) => page.Opacity = 1;
        public override Task Appearing(View content, PopupPage page) { page.Opacity = 1; return Task.CompletedTask; }
        public override Task Disappearing(View content, PopupPage page) { page.Opacity = 0; return Task.CompletedTask; }
    }

    public class MoveAnimation : FadeAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }

        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);
            if (content != null) Offset(content, page, PositionIn);
        }

        public override Task Appearing(View content, PopupPage page)
        {
            if (content != null) content.TranslationX = content.TranslationY = 0;
            return base.Appearing(content, page);
        }

        public override Task Disappearing(View content, PopupPage page)
        {
            if (content != null) Offset(content, page, PositionOut);
            return base.Disappearing(content, page);
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);
            if (content != null) content.TranslationX = content.TranslationY = 0;
        }

        /// <summary>
        /// Only Bottom moves the content here, by the page height, while the package's options also
        /// include Top, Left and Right.
        /// </summary>
        static void Offset(View content, PopupPage page, MoveAnimationOptions position)
        {
            if (position == MoveAnimationOptions.Bottom) content.TranslationY = page.Height;
        }
    }
}
