/*
 * Holds a username and password as B2BSecureString values and gives the class equality operators
 * that compare those two properties by object identity.
 */
using LorbeRel.Teams.Domain.Encryption;

namespace LorbeRel.Teams.Domain.Api.Models
{
    public class ServiceCredentials
    {
        public B2BSecureString Username { get; set; }
        public B2BSecureString Password { get; set; }

        public static bool operator ==(ServiceCredentials sc1, ServiceCredentials sc2)
        {
            if (sc1 is null) return sc2 is null;
            return sc1.Equals(sc2);
        }

        public static bool operator !=(ServiceCredentials sc1, ServiceCredentials sc2)
        {
            return !(sc1 == sc2);
        }

        public override bool Equals(object obj)
        {
            var sc = obj as ServiceCredentials;
            if (sc is null) return false;
            // Equal only when both objects share the very same Username and Password instances;
            // separate instances holding the same text compare unequal.
            return ReferenceEquals(sc.Password, Password) && ReferenceEquals(sc.Username, Username);
        }

        public override int GetHashCode()
        {
            return Password.GetHashCode() ^ Username.GetHashCode();
        }
    }
}
