// Stand-in for the updater (Updater.exe) and the main program (MelnoVia.exe) that the launcher
// starts: it only records how it was started and does no real work.
namespace MelnoVia.AppUpdater
{
    using System;
    using System.IO;
    using System.Reflection;
    //////////////////////////////////////////////////////////

    public static class StandIn
    {
        /// <summary>
        /// Writes the arguments it was given, joined by spaces, to its own exe file's name plus ".started".
        /// </summary>
        /// <param name="args">启动参数</param>
        static void Main(string[] args)
        {
            File.WriteAllText(Assembly.GetExecutingAssembly().Location + ".started", string.Join(" ", args));
        }
    }
}
