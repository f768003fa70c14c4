/*
 * Code-behind whose only work is loading the view's markup-defined layout when constructed.
 */
namespace LorbeRel.Teams.Authentication.LoginMethods.Azure
{
    public partial class AzureLoginView
    {
        public AzureLoginView()
        {
            InitializeComponent();
        }
    }
}
