/*
 * Code-behind for the password login control, which keeps the password as a SecureString in the
 * view model because a WPF PasswordBox exposes it only through properties such as SecurePassword.
 * A validating binding is attached once the data context becomes the view model, each change
 * copies SecurePassword across, and load and unload focus the username or clear the box.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorbeRel.Teams.Authentication.LoginMethods.Password
{
    /// <summary>
    /// Interaction logic for PasswordLoginControlView.xaml.
    /// </summary>
    public partial class PasswordLoginControlView : UserControl
    {
        public PasswordLoginControlView()
        {
            InitializeComponent();

            Unloaded += OnUnloaded; //need to handle it here because of the password
            Loaded += OnLoaded;

            DataContextChanged += (sender, args) =>
                {
                    // Any other data context, including null, leaves the box unbound.
                    if (!(args.NewValue is PasswordLoginControlViewModel))
                    {
                        return;
                    }

                    // Targets the view model's Password property so its data errors can surface on
                    // the box.
                    var passwordSecureStringLocalBinding = new Binding(PasswordProperty.Name)
                    {
                        Source = args.NewValue,
                        ValidatesOnDataErrors = true
                    };

                    PasswordInput.SetBinding(PasswordProperty, passwordSecureStringLocalBinding);
                };
        }

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(SecureString), typeof(PasswordLoginControlView));

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((PasswordLoginControlViewModel)DataContext).Password = PasswordInput.SecurePassword;
        }

        private void OnUnloaded(object sender, RoutedEventArgs args)
        {
            PasswordInput.Clear(); //clear the password box every time the view is being unloaded
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Starts the caret in the username field when the control appears.
            Username.Focus();
        }
    }
}
