/*
 * Holds a culture name; Culture builds its own nested class of the same shape instead.
 */
namespace LorbeRel.Teams.Localization
{
    public class LanguageSetting
    {
        public string CultureName { get; set; }
    }
}
