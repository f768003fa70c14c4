using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace LorbeRel.Teams.Tests
{
    /// <summary>
    /// The program's code reads its version and folder from the entry assembly, which xunit's
    /// AppDomain lacks; the first program that ExecuteAssembly runs in a domain becomes its entry,
    /// so an empty one (version 2.1) is written beside the test assembly and run.
    /// </summary>
    internal static class EntryProgram
    {
        private static readonly object Lock = new object();

        public static void Ensure()
        {
            lock (Lock)
            {
                if (Assembly.GetEntryAssembly() != null)
                    return;
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                var name = new AssemblyName("TestsEntryProgram") { Version = new Version(2, 1, 0, 0) };
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
                var program = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program");
                var main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
                main.GetILGenerator().Emit(OpCodes.Ret);
                program.CreateType();
                assembly.SetEntryPoint(main);
                assembly.Save(name.Name + ".exe");
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(folder, name.Name + ".exe"));
            }
        }
    }
}
