using System;

namespace CadSysLibShell.Example
{
    // Loads the file named first, sets the key=value pairs given after it in one edit, and prints all values.
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var shell = new CadSysLibShell())
            {
                shell.SetValueChangedReCall((aKey, aValue) => Console.WriteLine("changed: " + aKey + "=" + aValue));
                shell.ShowOn(IntPtr.Zero, "");
                shell.LoadFile(args[0]);
                shell.FirstEdit();
                shell.SetVars(string.Join("\n", args, 1, args.Length - 1), true);
                shell.EndEdit();
                Console.Write(shell.GetVars());
            }
        }
    }
}
