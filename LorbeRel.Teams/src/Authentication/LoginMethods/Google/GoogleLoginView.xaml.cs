namespace LorbeRel.Teams.Authentication.LoginMethods.Google
{
    /// <summary>
    /// Interaction logic for GoogleLoginView.xaml
    /// </summary>
    public partial class GoogleLoginView
    {
        public GoogleLoginView()
        {
            InitializeComponent();
        }
    }
}
