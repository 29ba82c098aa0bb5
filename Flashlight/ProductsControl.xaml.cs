using System.Windows.Controls;

namespace Flashlight
{
    /// <summary>
    /// One product row of the store page; WindowsStore fills its fields and wires its buy button.
    /// </summary>
    public partial class ProductsControl : UserControl
    {
        public ProductsControl()
        {
            InitializeComponent();
        }
    }
}
