using System.Windows.Controls;

namespace LorbeRel.Teams.Styles.Controls
{
    /// <summary>
    /// Interaction logic for MainError.xaml
    /// </summary>
    public partial class MainError : UserControl
    {
        public MainError()
        {
            // Builds the content declared in MainError.xaml; without it the control stays empty.
            InitializeComponent();
        }
    }
}
