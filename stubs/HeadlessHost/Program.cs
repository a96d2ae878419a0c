// Stand-in for the WinUI head: starts the app here and reads typed commands from standard input,
// printing the screen after each. The data folder (Preferences, SecureStorage, app data) is the
// first argument, else CALRAZO_DATA_DIR, else ./calrazo-data.
using HeadlessHost;

var dataDir = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("CALRAZO_DATA_DIR") ?? "calrazo-data";
var app = new HeadlessApp(Path.GetFullPath(dataDir));
Console.Write(app.Start());

while (Console.ReadLine() is { } line && line.Trim() != "quit")
{
    if (line.Trim().Length == 0) continue;
    Console.WriteLine($"> {line}");
    Console.Write(app.Run(line));
}
