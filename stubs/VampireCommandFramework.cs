// Stand-in for VampireCommandFramework, the chat command plug-in.
namespace VampireCommandFramework;

public class ChatCommandContext
{
    /// <summary>Sends one chat message to the command's caller; here it is printed.</summary>
    public void Reply(string v) => Console.WriteLine($"[chat] {v}");
}

public static class CommandRegistry
{
    /// <summary>Registers the calling assembly's chat commands; this plug-in declares none.</summary>
    public static void RegisterAll()
    {
    }
}
