// The start: plays the mod loader and the game for the mod (see Host), reading one command a line
// from standard input until `quit` or the end of input.
using System.Reflection;
using MelonLoader.Utils;

namespace Start;

public static class Program
{
    public static void Main()
    {
        MelonEnvironment.UserDataDirectory = Path.Combine(Environment.CurrentDirectory, "UserData");
        var mod = Host.LoadMod(Assembly.Load("SCH1_StackLimitPlus"));
        mod.OnInitializeMelon();
        var host = new Host(mod);
        bool terminal = !Console.IsInputRedirected;
        while (!host.Ended)
        {
            if (terminal) Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null) break;
            Console.Write(host.Execute(line));
        }
        host.End();
    }
}
