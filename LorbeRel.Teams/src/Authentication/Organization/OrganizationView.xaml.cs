/*
 * Code-behind for the organization view that moves keyboard focus to the OrganizationId element
 * once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorbeRel.Teams.Authentication.Organization
{
    public partial class OrganizationView : UserControl
    {
        public OrganizationView()
        {
            InitializeComponent();
            Loaded += (sender, args) => OrganizationId.Focus();
        }
    }
}
