// The start of FentaVex on this machine: the host plays the phone. It prints what a phone would
// show, takes the user's touches as commands on standard input, and keeps the app running until
// standard input closes.
// FENTAVEX_SITES=http://127.0.0.1:5080 dotnet run --project stubs/FentaVex.Host
using FentaVex.Host;

var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "FentaVex");
var phone = await Phone.StartAsync(Console.Out, dataFolder, Environment.GetEnvironmentVariable("FENTAVEX_SITES"));
var touchscreen = new Touchscreen(phone);
Console.WriteLine(Touchscreen.Help);
var input = Task.Run(async () =>
{
    while (Console.ReadLine() is { } line)
    {
        try
        {
            phone.Print(await touchscreen.RunAsync(line));
        }
        catch (Exception e)
        {
            phone.Print(Touchscreen.Escape($"[touch] {e.GetBaseException().Message}"));
        }
    }
});
// Until standard input closes, or the app exits itself.
await Task.WhenAny(input, phone.Closed);
phone.Stop();
