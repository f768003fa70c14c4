using System;
using System.Reflection;

namespace DalnoTro.Utils
{
    /// <summary>
    /// Version, title and location of the program's entry assembly.
    /// </summary>
    public static class EntryAssemblyInfo
    {
        private static Assembly Entry => Assembly.GetEntryAssembly();

        public static Version Version => Entry?.GetName().Version;

        public static string Title => Entry?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;

        public static string Location => Entry?.Location;
    }
}
