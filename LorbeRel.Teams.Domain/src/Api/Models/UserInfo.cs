/*
 * Pairs a user identifier with an email and compares instances by the string values of both
 * fields, so separate objects with matching fields are equal.
 */
namespace LorbeRel.Teams.Domain.Api.Models
{
    public class UserInfo
    {
        public string Identifier { get; set; }
        public string Email { get; set; }

        public static bool operator ==(UserInfo ue1, UserInfo ue2)
        {
            // A null left side equals only null; a null right side reaches Equals and yields
            // false.
            if (ue1 is null) return ue2 is null;
            return ue1.Equals(ue2);
        }

        public static bool operator !=(UserInfo ue1, UserInfo ue2)
        {
            return !(ue1 == ue2);
        }

        public override bool Equals(object obj)
        {
            var ue = obj as UserInfo;
            if (ue is null) return false;
            return ue.Identifier == Identifier && ue.Email == Email;
        }

        public override int GetHashCode()
        {
            return Identifier.GetHashCode() ^ Email.GetHashCode();
        }
    }
}
