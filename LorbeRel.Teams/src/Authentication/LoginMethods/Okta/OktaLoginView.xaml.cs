/*
 * Code-behind with no logic of its own; the constructor just builds the markup-defined layout.
 */
namespace LorbeRel.Teams.Authentication.LoginMethods.Okta
{
    public partial class OktaLoginView
    {
        public OktaLoginView()
        {
            InitializeComponent();
        }
    }
}
