/*
 * Event naming the repository files that could not be accessed, given as one string.
 */
namespace LorbeRel.Teams.Domain.Repository
{
    public class RepositoryInaccessibleEvent
    {
        public RepositoryInaccessibleEvent(string fullFileNames)
        {
            FullFileNames = fullFileNames;
        }

        public string FullFileNames { get; }
    }
}
