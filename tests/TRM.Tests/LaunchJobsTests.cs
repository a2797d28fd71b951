/*
 * Drives launch scenarios through the Phone helper and checks what the person would see. It covers
 * the onboarding slides and then the app guide on a first launch, stepping through the guide and
 * leaving it, and the back button's exit prompt. It also covers opening the app with a trace file
 * through a view intent. Buttons are found by walking the page's logical tree (All) and tapped
 * with SendClicked (TapButton), and labels are read by x:Name inside Phone.Run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Common.Localizations;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using TRM.Models;
using TRM.PopupPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TRM.Tests
{
    /// <summary>Launch jobs: onboarding, the app guide, exit by the back button, opening the app with a file.</summary>
    public class LaunchJobsTests
    {
        [Fact]
        public void FirstLaunchShowsTheSlidesThenTheGuideAndNotAgain()
        {
            var root = Directory.CreateTempSubdirectory("trm-phone-").FullName;
            Phone.Start(() => Preferences.Set("ShowOnboarding", true), root: root);
            var onboarding = Phone.Popup<OnboardingPage>();
            var slides = Phone.Run(() => ((IEnumerable<Onboarding>)onboarding.FindByName<CarouselView>("PortraitView").ItemsSource).ToList());
            Assert.Equal(new[] { AppResources.Graph, AppResources.Trace, AppResources.Menu }, slides.Select(s => s.Title));
            // Each slide's background image must give a stream, so every image resource resolves.
            Assert.All(slides, s => Assert.NotNull(((StreamImageSource)s.OnboardingBackgroundImage).Stream(default).Result));

            // Two Next taps reach the last slide, whose button reads Continue; continuing leads
            // straight to the guide.
            TapButton(onboarding, AppResources.Next);
            TapButton(onboarding, AppResources.Next);
            TapButton(onboarding, AppResources.Continue);
            Phone.Popup<WalkthroughPageMobile>();

            // Next launch, with the preferences as this run left them.
            var (onboard, guide) = Phone.Run(() => (Preferences.Get("ShowOnboarding", true), Preferences.Get("ToggleWalkthrough", true)));
            Phone.Start(() => { Preferences.Set("ShowOnboarding", onboard); Preferences.Set("ToggleWalkthrough", guide); }, root: root);
            Phone.Popup<WalkthroughPageMobile>();
            // The second launch shows the guide again but not the onboarding slides.
            Assert.DoesNotContain(Phone.Run(() => Phone.Popups.ToList()), p => p is OnboardingPage);
        }

        [Fact]
        public void GuideStepsForwardAndBackAndGotItLeavesIt()
        {
            Phone.Start(() => Preferences.Set("ToggleWalkthrough", true));
            var guide = Phone.Popup<WalkthroughPageMobile>();
            var shown = new List<string> { Message(guide) };
            // The first step shows no Previous button.
            Assert.False(Phone.Run(() => guide.FindByName<Button>("PreviousBtn").IsVisible));
            TapButton(guide, "NextBtn");
            TapButton(guide, "PreviousBtn");
            Assert.Equal(shown[0], Message(guide));

            // Seven more Next taps collect the messages of steps 2 to 8; eight distinct texts mean
            // no step repeats and none is skipped.
            for (var step = 2; step <= 8; step++)
            {
                TapButton(guide, "NextBtn");
                shown.Add(Message(guide));
            }
            Assert.Equal(8, shown.Distinct().Count());
            // On the last step a visible button named or labelled "Got it" closes every popup.
            TapButton(guide, "Got it");
            Phone.WaitFor(() => Phone.Popups.Count == 0);
        }

        [Fact]
        public void GuideExitPromptGoesBackToTheStepOrLeavesWithTheDontShowAgainChoice()
        {
            Phone.Start();
            // Flyout entry 3 opens the system settings, whose App Guide button asks for
            // confirmation before the guide opens.
            Phone.FlyoutMenu(3);
            TapButton(Phone.Popup<SystemSettingPage>(), "App Guide");
            Phone.Confirm();
            var guide = Phone.Popup<WalkthroughPageMobile>();
            TapButton(guide, "NextBtn");
            var step = Message(guide);

            // The prompt's Cancel, and back on the prompt, return to the step.
            TapButton(guide, "CancelBtn");
            // The exit prompt reuses MessageLbl, so its text replaces the step's message.
            Assert.Equal("Are you sure you want to exit the guide?", Message(guide));
            TapButton(guide, "CancelBtn");
            Assert.Equal(step, Message(guide));
            TapButton(guide, "CancelBtn");
            Phone.Run(() => Phone.Activity.OnBackPressed());
            Assert.Equal(step, Message(guide));

            // Yes leaves the guide and keeps "Don't show again".
            TapButton(guide, "CancelBtn");
            // Checks "Don't show again" before Yes, so leaving saves ToggleWalkthrough as false.
            Phone.Run(() => guide.FindByName<CheckBox>("ShowAgainCheckBox").IsChecked = true);
            TapButton(guide, AppResources.Yes);
            Phone.WaitFor(() => !Phone.Popups.Contains(guide));
            Assert.False(Preferences.Get("ToggleWalkthrough", true));
        }

        [Fact]
        public void BackOnTheMainPageAsksAndConfirmEndsTheApp()
        {
            var kills = 0;
            // Counts process kills; the handler is hooked before the start, so a kill during
            // startup would also count.
            global::Android.OS.Process.Killed += _ => kills++;
            Phone.Start();

            Phone.Run(() => Phone.Activity.OnBackPressed());
            var alert = Phone.Popup<CustomAlertPageMobile>();
            // Either of two localized close messages may appear.
            Assert.Contains(Phone.Run(() => alert.FindByName<Label>("messageLbl").Text), new[] { AppResources.MobileCloseConfirmation, AppResources.MobileCloseConfimationAlternative });
            Phone.Run(() => Phone.Activity.OnBackPressed());   // back with the popup open closes it
            Phone.WaitFor(() => Phone.Popups.Count == 0);

            Phone.Run(() => Phone.Activity.OnBackPressed());
            // Cancel here is a Label named CancelBtn, so it is tapped through Phone.Tap; TapButton
            // only finds Buttons.
            Phone.Tap(Phone.Popup<CustomAlertPageMobile>().FindByName<Label>("CancelBtn"));
            Phone.WaitFor(() => Phone.Popups.Count == 0);
            Assert.Equal(0, kills);

            Phone.Run(() => Phone.Activity.OnBackPressed());
            // Confirming ends the app: the kill count reaches exactly one.
            Phone.Confirm();
            Phone.WaitFor(() => kills == 1);
        }

        [Fact]
        public void OpenWithAFileShowsItsTraceAndDisplayTraceLoadsMore()
        {
            var drop = Phone.Data("traces/drop-v2.tdr");
            // A new process starts without traces (TraceManager outlives the launches here).
            Phone.Start(() => { if (Xamarin.Forms.Application.Current != null) TraceManager.Current.Traces?.Clear(); }, new Intent(Intent.ActionView) { Data = global::Android.Net.Uri.FromFile(new Java.IO.File(drop)) });
            // The trace from the intent's file Uri is loaded and the graph is shown.
            Phone.WaitFor(() => TraceManager.Current.Traces?.Count == 1 && Phone.Main.GraphVisibility);
            Assert.Equal("drop-v2.tdr", Phone.Run(() => TraceManager.Current.Traces.Single().FileName));

            var feeder = Phone.Data("traces/feeder.tdr");
            // DisplayTrace adds a second trace next to the first rather than replacing it.
            Phone.Run(() => ((App)Xamarin.Forms.Application.Current).DisplayTrace(new ProjectFileInfo { Path = feeder, Json = File.ReadAllText(feeder) }));
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 2);
        }

        [Fact]
        public void OpenWithATraceWithoutACableShowsIt()
        {
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Phone.Data("traces/feeder.tdr")));
            json.Remove("cable");
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "no-cable.tdr");
            File.WriteAllText(path, json.ToString());
            Phone.Start(() => { if (Xamarin.Forms.Application.Current != null) TraceManager.Current.Traces?.Clear(); }, new Intent(Intent.ActionView) { Data = global::Android.Net.Uri.FromFile(new Java.IO.File(path)) });
            Phone.WaitFor(() => TraceManager.Current.Traces?.Count == 1 && Phone.Main.GraphVisibility);
            // A pause so that a failure while the trace is drawn, after the graph turns visible,
            // is recorded before Crashes is checked.
            System.Threading.Thread.Sleep(1000);
            Assert.Empty(Phone.Crashes);
        }

        /// <summary>
        /// Reads the guide's MessageLbl, which shows both the steps and the exit prompt.
        /// </summary>
        static string Message(Page guide) => Phone.Run(() => guide.FindByName<Label>("MessageLbl").Text);

        /// <summary>Taps the visible button with this x:Name or text.</summary>
        static void TapButton(Element page, string nameOrText) => Phone.Run(() =>
            All(page).OfType<Button>().First(b => b.IsVisible && (b.Text == nameOrText || b.StyleId == nameOrText)).SendClicked());

        /// <summary>
        /// Preorder walk: the element itself, then each logical child's subtree in turn, so
        /// TapButton's First picks the earliest matching button in that order.
        /// </summary>
        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
    }
}
