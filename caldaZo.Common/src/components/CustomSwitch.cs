/*
 * A Xamarin.Forms Switch subclass whose constructor only calls the base constructor.
 */
using Xamarin.Forms;

namespace caldaZo.Common.components
{
    public class CustomSwitch : Switch
    {
        public CustomSwitch() : base()
        {
            
        }
    }
}
