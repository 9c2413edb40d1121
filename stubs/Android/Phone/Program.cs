// The phone's console: boots the app, prints the screen, then reads one command a line from
// standard input and prints the screen after it, until "quit" or the end of input.
using Device = Android.Host.Device;

// What the app traces goes to standard error, as Android's log.
System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(useErrorStream: true));
var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "elbenor-phone");
var device = new Device(folder);
Console.WriteLine(device.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length > 0)
        Console.WriteLine(device.Run(line));
}
