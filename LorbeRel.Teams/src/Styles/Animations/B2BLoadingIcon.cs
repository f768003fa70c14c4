/*
 * Declares an empty UserControl subclass with no members of its own.
 */
using System.Windows.Controls;
 
namespace LorbeRel.Teams.Styles.Animations
{
    public class B2BLoadingIcon : UserControl
    {
    }
}
