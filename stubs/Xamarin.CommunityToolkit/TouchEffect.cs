// Stand-in for Xamarin.CommunityToolkit's TouchEffect, written for this app's calls: the attached
// commands, the Completed event, and Tap/LongPress for the platform to raise a touch with.
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Effects
{
    public delegate void TouchCompletedEventHandler(VisualElement sender, TouchCompletedEventArgs args);

    public class TouchCompletedEventArgs : EventArgs
    {
    }

    public class TouchEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public TouchEffect() : base("Xamarin.CommunityToolkit.TouchEffect")
        {
        }

        /// <summary>
        /// Raised on each effect of the element after a tap, with the element as sender.
        /// </summary>
        public event TouchCompletedEventHandler Completed;

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);

        public static ICommand GetLongPressCommand(BindableObject view) => (ICommand)view.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject view, ICommand value) => view.SetValue(LongPressCommandProperty, value);

        public static object GetLongPressCommandParameter(BindableObject view) => view.GetValue(LongPressCommandParameterProperty);

        public static void SetLongPressCommandParameter(BindableObject view, object value) => view.SetValue(LongPressCommandParameterProperty, value);

        public static bool GetNativeAnimation(BindableObject view) => (bool)view.GetValue(NativeAnimationProperty);

        public static void SetNativeAnimation(BindableObject view, bool value) => view.SetValue(NativeAnimationProperty, value);

        /// <summary>
        /// What a finished touch does: the element's command with its parameter (when it can run),
        /// then Completed on the element's touch effects.
        /// </summary>
        public static void Tap(VisualElement element)
        {
            var parameter = GetCommandParameter(element);
            var command = GetCommand(element);
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
            foreach (var effect in element.Effects.OfType<TouchEffect>())
            {
                effect.Completed?.Invoke(element, new TouchCompletedEventArgs());
            }
        }

        /// <summary>
        /// What holding the element does: its long press command with its parameter.
        /// </summary>
        public static void LongPress(VisualElement element)
        {
            var parameter = GetLongPressCommandParameter(element);
            var command = GetLongPressCommand(element);
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
        }
    }
}
