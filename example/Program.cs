// Plays the Android host for the app, and no more: starts it, then does in order what each argument
// says the user or the sign page does (see README), printing what the app did after each step.
using System.Globalization;
using Android.Content.Res;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using TocTime;
using TocTime.Stubs;

// Set before the host is built, so the tab bar colours printed below come from night mode.
if (args.Contains("night"))
	StandInDevice.CurrentActivity!.Resources!.Configuration!.UiMode = UiMode.NightYes;
var host = new StandInHost();
// Gives the app time to load the sign page before its address is printed.
Thread.Sleep(300);
Console.WriteLine($"Pestañas: {string.Join(", ", host.Tabs.Children.Select(p => p.Title))}");
Console.WriteLine($"Barra: texto {host.Tabs.BarTextColor.ToArgbHex()}, fondo {host.Tabs.BarBackgroundColor.ToArgbHex()}");
Console.WriteLine($"Página: {host.WebView.PlatformView.Url}");

// Info is the second tab; the cast throws if another page is there.
var info = (Info)host.Tabs.Children[1];
foreach (var arg in args.Where(a => a != "night"))
{
	Console.WriteLine($"> {arg}");
	// Counted before the step, so only the scripts this step caused are printed below.
	var ran = host.WebView.Scripts.Count;
	if (arg.StartsWith("gps:"))
	{
		// Takes "gps:lat,lon" with invariant decimals, e.g. gps:40.4168,-3.7038; fewer than two
		// numbers throws.
		var fix = arg[4..].Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
		StandInDevice.Fix = new Location(fix[0], fix[1]);
	}
	else if (arg == "deny-location")
		StandInDevice.LocationAnswer = PermissionStatus.Denied;
	else if (arg.StartsWith("js:"))
		Console.WriteLine($"  página: {host.WebView.RunScript(arg[3..])}");
	else if (arg.Contains("://"))
		MainThread.BeginInvokeOnMainThread(() => host.WebView.LoadUrl(arg));
	else if (arg == "info")
		MainThread.BeginInvokeOnMainThread(() => host.Tabs.CurrentPage = info);
	else if (arg.StartsWith("tap:"))
	{
		var links = info.GetVisualTreeDescendants().OfType<Label>().Where(l => l.GestureRecognizers.Count > 0).ToList();
		// tap:N counts from 1 over the Info labels that carry a tap gesture, in visual-tree order.
		var tap = (TapGestureRecognizer)links[int.Parse(arg[4..]) - 1].GestureRecognizers[0];
		MainThread.BeginInvokeOnMainThread(() => tap.Command!.Execute(null));
	}
	else
		Console.WriteLine("  argumento desconocido");
	// Lets work the step started on other threads finish before the state is printed.
	Thread.Sleep(300);

	if (arg == "info")
		foreach (var label in info.GetVisualTreeDescendants().OfType<Label>())
			Console.WriteLine($"  | {label.Text}");
	foreach (var script in host.WebView.Scripts.Skip(ran))
		Console.WriteLine($"  la app ejecutó: {script}");
	// "-" stands for a key that is not stored.
	Console.WriteLine($"  credenciales: usuario {StandInDevice.Preferences.GetValueOrDefault("user_name", "-")}, contraseña {StandInDevice.SecureStorage.GetValueOrDefault("user_password", "-")}");
	Console.WriteLine($"  enlaces abiertos: {string.Join(", ", StandInDevice.OpenedLinks)}");
}
