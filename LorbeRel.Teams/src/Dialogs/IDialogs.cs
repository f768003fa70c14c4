/*
 * Contract with one method that takes a Caliburn.Micro Screen to show.
 */
using Caliburn.Micro;

namespace LorbeRel.Teams.Dialogs
{
    public interface IDialogs
    {
        void Show(Screen dialogVm);
    }
}
