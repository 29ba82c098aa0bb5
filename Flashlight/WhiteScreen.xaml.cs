using Microsoft.Phone.Controls;

namespace Flashlight
{
    /// <summary>
    /// A plain white page, for light from the screen; the back key returns to the main page.
    /// </summary>
    public partial class WhiteScreen : PhoneApplicationPage
    {
        public WhiteScreen()
        {
            InitializeComponent();
        }
    }
}
