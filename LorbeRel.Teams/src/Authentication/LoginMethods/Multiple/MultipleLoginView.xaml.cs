/*
 * Code-behind for the multiple-login control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace LorbeRel.Teams.Authentication.LoginMethods.Multiple
{
    public partial class MultipleLoginView : UserControl
    {
        public MultipleLoginView()
        {
            InitializeComponent();
        }
  }
}
