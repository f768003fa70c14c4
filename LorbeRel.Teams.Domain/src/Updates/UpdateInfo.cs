/*
 * Describes an available update by title, description and the app version recorded when it was
 * fetched, and compares instances by value, so two objects holding the same three strings are
 * equal.
 */
namespace LorbeRel.Teams.Domain.Updates
{
    public class UpdateInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string AppVersionWhenGotUpdate { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is UpdateInfo other)
            {
                // String == compares ordinally and case-sensitively, and two null fields count as
                // equal.
                return other.Title == Title && other.Description == Description && other.AppVersionWhenGotUpdate == AppVersionWhenGotUpdate;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Title.GetHashCode() ^ Description.GetHashCode() ^ AppVersionWhenGotUpdate.GetHashCode();
        }
    }
}
