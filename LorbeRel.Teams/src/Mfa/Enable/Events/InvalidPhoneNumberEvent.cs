/*
 * Event carrying the error message for a phone number found invalid.
 */
namespace LorbeRel.Teams.Mfa.Enable.Events
{
    public class InvalidPhoneNumberEvent
    {
        public InvalidPhoneNumberEvent(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
