// Example host: does the game server's part for MirPlugin against the host stand-in
// (stubs/M2Server, libM2Server.exe.so), not the server itself. Reads events from standard input:
//   player NAME [RACE] [IP] | run LINE | runc LINE | var NAME | login | ghost | recalc
//   attack TARGETNAME DAMAGE [MAGICID] | menu CAPTION
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MirPlugin;

/// <summary>
/// Drives the plug-in from standard input, one event per line. One native handle is kept per player
/// name, and every command except player and menu acts on current.
/// </summary>
static class Program
{
    [DllImport("M2Server.exe")] static extern IntPtr Host_NewPlayer(string name, int race, string ip);
    [DllImport("M2Server.exe")] static extern int Host_Run(IntPtr play, string line, int condition);
    [DllImport("M2Server.exe")] static extern string Host_GetVar(IntPtr play, string name);
    [DllImport("M2Server.exe")] static extern string Host_Labels(IntPtr play);
    [DllImport("M2Server.exe")] static extern string Host_Messages(IntPtr play);
    [DllImport("M2Server.exe")] static extern void Host_ClearLogs(IntPtr play);
    [DllImport("M2Server.exe")] static extern int Host_Login(IntPtr play);
    [DllImport("M2Server.exe")] static extern int Host_Ghost(IntPtr play);
    [DllImport("M2Server.exe")] static extern int Host_Recalc(IntPtr play);
    [DllImport("M2Server.exe")] static extern int Host_Attack(IntPtr attacker, IntPtr target, int magicId, int damage, int magic);
    [DllImport("M2Server.exe")] static extern int Host_ClickMenu(string caption);

    static void Main()
    {
        // The GC.KeepAlive at the end keeps this delegate reachable until after UnInit, so the
        // plug-in can call it for the whole run.
        OutMessage msg = (text, len, mode) => Console.WriteLine(text);
        Console.WriteLine("InitPlug: " + OutDLL.InitPlug(0, msg, 0, 0, 0));

        var players = new Dictionary<string, IntPtr>();
        IntPtr current = IntPtr.Zero;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            // Everything after the first word, with its inner spacing kept, so run and runc pass
            // the script line as typed.
            string rest = line.Substring(w[0].Length).Trim();
            // Only player and menu work before a player exists; every other command needs the
            // current handle.
            if (w[0] != "player" && w[0] != "menu" && current == IntPtr.Zero)
            {
                Console.WriteLine("no player yet");
                continue;
            }
            switch (w[0])
            {
                case "player":
                    if (w.Length < 2) { Console.WriteLine("player NAME [RACE] [IP]"); break; }
                    // A known name only switches current, and its RACE and IP are then ignored.
                    // RACE must be an integer, because int.Parse throws otherwise.
                    if (!players.TryGetValue(w[1], out current))
                    {
                        int race = w.Length > 2 ? int.Parse(w[2]) : 0;
                        current = players[w[1]] = Host_NewPlayer(w[1], race, w.Length > 3 ? w[3] : "127.0.0.1");
                    }
                    Console.WriteLine("player " + w[1]);
                    break;
                case "run":
                case "runc":
                    // Logs are cleared first so that the labels and messages printed belong to
                    // this run only.
                    Host_ClearLogs(current);
                    // runc passes condition 1 and run passes 0.
                    Console.WriteLine("result: " + Host_Run(current, rest, w[0] == "runc" ? 1 : 0));
                    Print("label", Host_Labels(current));
                    Print("message", Host_Messages(current));
                    break;
                case "var":
                    Console.WriteLine(rest + " = " + Host_GetVar(current, rest));
                    break;
                case "login":
                    Console.WriteLine("login: " + Host_Login(current));
                    break;
                case "ghost":
                    Console.WriteLine("ghost: " + Host_Ghost(current));
                    break;
                case "recalc":
                    Console.WriteLine("recalc: " + Host_Recalc(current));
                    break;
                case "attack":
                    IntPtr target;
                    // The target must already have been created with player. DAMAGE and MAGICID
                    // must be integers.
                    if (w.Length < 3 || !players.TryGetValue(w[1], out target)) { Console.WriteLine("attack TARGETNAME DAMAGE [MAGICID]"); break; }
                    int magicId = w.Length > 3 ? int.Parse(w[3]) : 0;
                    // The last argument is 1 exactly when a MAGICID was given.
                    Console.WriteLine("damage: " + Host_Attack(current, target, magicId, int.Parse(w[2]), w.Length > 3 ? 1 : 0));
                    break;
                case "menu":
                    Console.WriteLine("menu: " + (Host_ClickMenu(rest) == 1 ? "clicked" : "nothing to click"));
                    break;
                default:
                    Console.WriteLine("unknown event: " + w[0]);
                    break;
            }
        }

        // Runs once standard input ends.
        OutDLL.UnInit();
        GC.KeepAlive(msg);
    }

    static void Print(string kind, string lines)
    {
        // Empty lines are dropped, so an empty log prints nothing.
        foreach (var s in lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            Console.WriteLine(kind + ": " + s);
    }
}
