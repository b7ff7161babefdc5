// Stand-in for an Android phone running the Xamarin.Android app (not the real thing): seeds the service data
// folder, launches the MainLauncher activity on Android.Host.AndroidDevice and drives it with commands from
// stdin, one a line: screen, tap TEXT [#N], type PLACEHOLDER TEXT, pick [TITLE] ITEM, search, scroll, back,
// intent KEY VALUE, wait, quit. Alerts print as they show; the screen prints after each command.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.Host;
using Microsoft.WindowsAzure.MobileServices;

// The app reads the same variable (TodoXaml.Constants.Url).
string folder = Environment.GetEnvironmentVariable("TODOXAML_SERVICE");
if (string.IsNullOrEmpty(folder))
{
    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".todoxaml", "service");
    Environment.SetEnvironmentVariable("TODOXAML_SERVICE", folder);
}
MobileServiceSample.CopyTo(folder);

var device = new AndroidDevice();
device.Start();
device.Screen();
string line;
while (!device.Ended && (line = Console.ReadLine()) != null)
{
    string typed = line.TrimEnd('\r').TrimStart(); // "type" keeps the spaces typed after the text
    line = line.Trim();
    if (line.Length == 0)
        continue;
    Console.WriteLine("> " + line);
    int space = line.IndexOf(' ');
    string command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
    string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
    switch (command)
    {
        case "quit":
            device.Stop();
            return 0;
        case "screen":
            break;
        case "tap":
            var nth = Regex.Match(rest, @"^(.*\S)\s+#(\d+)$");
            if (nth.Success)
                device.Tap(nth.Groups[1].Value, int.Parse(nth.Groups[2].Value));
            else
                device.Tap(rest);
            break;
        case "type":
            device.Type(space < 0 ? "" : typed.Substring(space + 1).TrimStart());
            break;
        case "pick":
            device.Pick(rest);
            break;
        case "search":
            device.Search();
            break;
        case "scroll":
            device.Scroll();
            break;
        case "back":
            device.Back();
            break;
        case "intent":
            var kv = rest.Split(' ', 2);
            device.Intent(kv[0], kv.Length > 1 ? kv[1] : "");
            break;
        case "wait":
            device.WaitIdle();
            break;
        default:
            Console.WriteLine("unknown command (screen, tap TEXT [#N], type PLACEHOLDER TEXT, pick [TITLE] ITEM, search, scroll, back, intent KEY VALUE, wait, quit)");
            continue;
    }
    device.Screen();
}
device.Stop();
return 0;
