/*
 * Event carrying a phone number string exactly as passed to its constructor.
 */
namespace LorbeRel.Teams.Mfa.Enable.Events
{
    public class PhoneNumberEnteredEvent
    {
        public PhoneNumberEnteredEvent(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }
    }
}
