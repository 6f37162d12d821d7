// The start: the stand-in game loads the mod from its own build folder as MelonLoader does, then
// reads typed commands from standard input, one a line, and prints what each did.
using System;
using System.IO;
using Hosts;

var mod = Path.Combine(AppContext.BaseDirectory, "SecurityCameras.dll");
World.Start(mod, args);
Console.Write(World.TakeOutput());
Console.WriteLine("In the menu. Commands: " + Commands.Help);
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.Write(Commands.Run(line));
    if (line.Trim() == "quit") break;
}
