using System.Windows.Input;
using Xamarin.Forms;

namespace caldaZo.Common.components.customrenderers
{
    /// <summary>
    /// Runs the view's attached Command when the view is tapped. Views add the effect with
    /// Effect.Resolve("caldaZo.TappedEffect"); each platform exports the effect that does the
    /// tap handling under that name.
    /// </summary>
    public class TappedEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TappedEffect), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public TappedEffect() : base("caldaZo.TappedEffect")
        {
        }
    }
}
