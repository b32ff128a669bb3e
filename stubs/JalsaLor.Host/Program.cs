// The console host (not part of the app): stands in for the device and the renderer. It builds the app with
// MauiProgram.CreateMauiApp(), opens its window, shows the current page (or popup) as text and takes typed
// commands; alerts are answered by typing a button's number or text.
//   dotnet run --project stubs/JalsaLor.Host [-- --data FOLDER] [--server http://localhost:57837]
using CommunityToolkit.Maui.Views;
using JalsaLor.Host;
using JalsaLor.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

string dataFolder = Path.Combine(Environment.CurrentDirectory, "host-data");
string server = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data")
    {
        dataFolder = args[i + 1];
    }
    else if (args[i] == "--server")
    {
        server = args[i + 1].TrimEnd('/');
    }
}

DeviceStandIn.Install(dataFolder);
var console = new ConsoleScreen(Console.In, Console.Out);
Dialogs.Answerer = console.Ask;
AppHost.UnhandledException += ex => Console.Out.WriteLine("! " + ex.Message);

MauiApp mauiApp = MauiProgram.CreateMauiApp();
// the App sets the back-end address of its platform; --server points it elsewhere on this machine
AppHost.Invoke(() => mauiApp.Services.GetService(typeof(Application)));
if (server != null)
{
    JalsaLor.Common.Common.Settings.InitSettings(server + "/Mobile/");
}
AppHost.Start(mauiApp);
console.Run();
