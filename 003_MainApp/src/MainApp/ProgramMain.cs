/*
 * Runs a Machine until a key is pressed, taking its variant from the first argument when that
 * parses as an integer, else 0.
 */
using System;
using MachineLib;
using LogLib;

namespace MainApp
{
    class ProgramMain
    {
        
        static void Main(string[] args)
        {            
            Log.Instance.Info("********** MainApp started **********");

            // create the machine
            using (var m = new Machine(args != null && args.Length > 0 && int.TryParse(args[0], out int variant) ? variant : 0, new string[] { "generalCommands", "streamHandlersCommands" }))
            {                
                Console.WriteLine("Press any key to quit...");
                // Blocking here keeps the machine alive; any key ends the using block and disposes
                // it before the end is logged.
                Console.ReadKey();
            };

            Log.Instance.Info("********** MainApp ended **********");
        }
    }
}
