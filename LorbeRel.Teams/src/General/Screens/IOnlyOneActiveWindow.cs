using System.Dynamic;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace LorbeRel.Teams.General.Screens
{
    /// <summary>
    /// Activatable window identified by Type, supplying settings for the next window of that type.
    /// </summary>
    public interface IOnlyOneActiveWindow : IActivate
    {
        OnlyOneActiveWindowType Type { get; }

        void ForceClose();

        // Returns a dictionary with settings to set to the new window.
        Task<ExpandoObject> GetInitialWindowSettings();
    }

    public enum OnlyOneActiveWindowType
    {
        /// <summary>
        /// The zero value, so an unset field reads as None.
        /// </summary>
        None,
        Login,
        Main,
        Settings
    }
}
