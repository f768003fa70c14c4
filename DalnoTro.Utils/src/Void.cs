namespace DalnoTro.Utils
{
    /// <summary>
    /// The result of a call that has no result, for code that needs one.
    /// </summary>
    public struct Void
    {
    }
}
