/*
 * Delegate type for a callback that receives one log message.
 */
namespace DalnoTro.KillSwitchSdk
{
    public delegate void Logger(string str);
}
