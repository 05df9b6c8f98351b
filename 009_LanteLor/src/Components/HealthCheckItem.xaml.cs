using System.Windows;
using System.Windows.Controls;


namespace LanteLor.Components
{
    public partial class HealthCheckItem : UserControl
    {
        // Forwards the Button Click event of the remediationButton
        public event RoutedEventHandler Click;

        // Constructor
        public HealthCheckItem()
        {
            InitializeComponent(); // Initializes the components in the XAML
        }

        // Callback method associated with the Click event of the remediation button
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Invokes the Click event handlers subscribed to this object, forwarding the event arguments
            Click?.Invoke(this, e);
        }
    }
}
