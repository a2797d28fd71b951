// Stand-in for Xamarin.CommunityToolkit: TouchEffect and CornerRadiusEffect attached properties.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        /// <summary>
        /// Stored only: this stub plays no touch animation, whereas the toolkit's TouchEffect uses
        /// this value to turn on the platform's own press feedback.
        /// </summary>
        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null, propertyChanged: OnCommandChanged);
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static bool GetNativeAnimation(BindableObject b) => (bool)b.GetValue(NativeAnimationProperty);
        public static void SetNativeAnimation(BindableObject b, bool value) => b.SetValue(NativeAnimationProperty, value);
        public static ICommand GetCommand(BindableObject b) => (ICommand)b.GetValue(CommandProperty);
        public static void SetCommand(BindableObject b, ICommand value) => b.SetValue(CommandProperty, value);
        public static object GetCommandParameter(BindableObject b) => b.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject b, object value) => b.SetValue(CommandParameterProperty, value);

        static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(TapGestureRecognizer), typeof(TouchEffect), null);

        // A tap on the view runs Command(CommandParameter): a TapGestureRecognizer is attached once the view gets a Command.
        static void OnCommandChanged(BindableObject b, object oldValue, object newValue)
        {
            if (!(b is View view) || newValue == null || view.GetValue(TapProperty) != null) return;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                var command = GetCommand(view);
                var parameter = GetCommandParameter(view);
                if (command?.CanExecute(parameter) == true) command.Execute(parameter);
            };
            view.SetValue(TapProperty, tap);
            view.GestureRecognizers.Add(tap);
        }
    }

    public static class CornerRadiusEffect
    {
        /// <summary>
        /// Stored only: nothing in this stub clips the view, whereas the toolkit's effect rounds
        /// the view's corners by this radius.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject b) => (CornerRadius)b.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(BindableObject b, CornerRadius value) => b.SetValue(CornerRadiusProperty, value);
    }
}
