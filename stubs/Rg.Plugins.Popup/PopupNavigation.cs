// Stand-in for Rg.Plugins.Popup: the popup stack (IPopupNavigation, PopupNavigation.Instance) and Popup.Init/SendBackPressed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// Unlike the package's interface, this one has no Pushing, Pushed, Popping or Popped events.
    /// </summary>
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        static IPopupNavigation _instance;
        public static IPopupNavigation Instance => _instance ??= new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();
        readonly Dictionary<PopupPage, Task> _removing = new Dictionary<PopupPage, Task>();

        public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before pushing it again");
            _stack.Add(page);
            return ShowAsync(page, animate);
        }

        /// <summary>
        /// Runs at once on the calling thread and puts nothing on screen, whereas the package adds
        /// the page through its platform layer on the main thread.
        /// </summary>
        async Task ShowAsync(PopupPage page, bool animate)
        {
            var animation = animate ? page.Animation : null;
            animation?.Preparing(page.Content, page);
            page.Parent = Application.Current;
            page.SendAppearing();
            if (animation != null) await animation.Appearing(page.Content, page);
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
            return Task.WhenAll(_stack.AsEnumerable().Reverse().ToList().Select(p => RemovePageAsync(p, animate)));
        }

        // The page stays on the stack until its removal, run on the main thread after this call, has finished;
        // a removal asked for meanwhile gets the running one.
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new InvalidOperationException("Page can not be null");
            if (_removing.TryGetValue(page, out var running)) return running;
            if (!_stack.Contains(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _removing[page] = done.Task;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await HideAsync(page, animate);
                    _removing.Remove(page);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    _removing.Remove(page);
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        async Task HideAsync(PopupPage page, bool animate)
        {
            var animation = animate ? page.Animation : null;
            if (animation != null) await animation.Disappearing(page.Content, page);
            page.SendDisappearing();
            animation?.Disposing(page.Content, page);
            _stack.Remove(page);
            page.Parent = null;
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // No platform layer to set up here; kept so the host can call it as with the package.
        public static void Init(object context) { }

        // Hardware back: the top popup gets OnBackButtonPressed; unless it handles it, it is popped.
        // Returns true when a popup took the press, otherwise runs backPressedHandler.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count == 0) { backPressedHandler?.Invoke(); return false; }
            var top = stack[stack.Count - 1];
            if (!top.SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}
