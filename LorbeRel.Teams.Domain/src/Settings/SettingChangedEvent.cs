/*
 * Base for setting events that carry a new value plus a flag marking it as forced, so listeners
 * can treat forced changes differently.
 */
namespace LorbeRel.Teams.Domain.Settings
{
    public abstract class SettingChangedEvent<T>
    {
        protected SettingChangedEvent(T newValue, bool isForced)
        {
            NewValue = newValue;
            IsForced = isForced;
        }
        public T NewValue { get; }
        public bool IsForced { get; }
    }
}
