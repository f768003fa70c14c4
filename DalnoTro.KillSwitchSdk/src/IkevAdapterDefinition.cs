/*
 * Holds one settable adapter name as a value type.
 */
namespace DalnoTro.KillSwitchSdk
{
    public struct IkevAdapterDefinition
    {
        public IkevAdapterDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
