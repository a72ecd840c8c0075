using Android.Content.Res;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Plugin.LocalNotification;
using TocTime.Shared;
using TocTime.Stubs;
using Xunit;

// The stand-ins hold static state: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TocTime.Tests;

public class AppTests
{
	const string SignPage = Common.domain + Common.signTarget;

	/// <summary>
	/// Polls up to 500 times at 10 ms, about five seconds, then asserts once more so a timeout
	/// fails the test instead of passing silently.
	/// </summary>
	static void Until(Func<bool> done)
	{
		for (var i = 0; i < 500 && !done(); i++)
			Thread.Sleep(10);
		Assert.True(done());
	}

	// Starts the app as Android does and waits for the sign page
	static StandInHost Start()
	{
		var host = new StandInHost();
		// The app loads the sign page when it starts, so this URL shows that the handler is
		// attached and the first load has finished.
		Until(() => host.WebView.PlatformView.Url == SignPage);
		return host;
	}

	// The page navigates: app://message/?{json} is a message to the app
	static void Navigate(StandInHost host, string url) => MainThread.BeginInvokeOnMainThread(() => host.WebView.LoadUrl(url));

	static void Send(StandInHost host, string json) => Navigate(host, "app://message/?" + json);

	/// <summary>
	/// The JSON sits inside single quotes in the script, so it must contain none, and it is stored
	/// under the key 'h' that the hourLocalStorage messages name.
	/// </summary>
	static void StoreHours(StandInHost host, string json) => host.WebView.RunScript($"localStorage.setItem('h', '{json}')");

	static string[] Colours(TabbedPage tabs) => [tabs.BarTextColor.ToArgbHex(), tabs.BarBackgroundColor.ToArgbHex()];

	[Fact]
	public async Task StartShowsBothTabsInTheThemeColoursAndClearsReminders()
	{
		// This reminder exists before start, and the empty list asserted below shows that start
		// cancels it.
		await LocalNotificationCenter.Current.Show(new NotificationRequest { NotificationId = 1, Title = "Entrada" });
		var configuration = StandInDevice.CurrentActivity!.Resources!.Configuration!;
		configuration.UiMode = UiMode.NightNo;
		var host = Start();

		Assert.Equal(["Fichar", "Información"], host.Tabs.Children.Select(p => p.Title));
		Assert.IsType<Sign>(host.Tabs.Children[0]);
		Assert.IsType<Info>(host.Tabs.Children[1]);
		Assert.Equal(["#000000", "#F5F5F5"], Colours(host.Tabs));
		Assert.Empty(await NotificationUtils.GetScheduledNotifications());

		// The user's theme wins over the activity's night mode
		Application.Current!.UserAppTheme = AppTheme.Dark;
		// CreateWindow builds a fresh TabbedPage, so the bar colours are read again under the
		// user's Dark theme without a new host.
		var window = (Window)((IApplication)Application.Current).CreateWindow(null);
		Assert.Equal(["#FFFFFF", "#333333"], Colours((TabbedPage)window.Page!));

		// Night mode with other bits of UiMode set
		configuration.UiMode = UiMode.NightYes | (UiMode)0x01;
		// 0x20 | 0x01 = 0x21 is not equal to NightYes, so the dark colours show that only the
		// night bits are tested.
		try
		{
			Assert.Equal(["#FFFFFF", "#333333"], Colours(new StandInHost().Tabs));
		}
		finally
		{
			// Night mode is static device state and would otherwise leak into later tests.
			configuration.UiMode = UiMode.NightNo;
		}
	}

	[Fact]
	public void SignPageLoadsWithScriptsAndStorageOnAndShowsTheIndicatorWhileNavigating()
	{
		var host = Start();
		var settings = host.WebView.PlatformView.Settings;
		Assert.True(settings.JavaScriptEnabled && settings.DomStorageEnabled && settings.DatabaseEnabled);
		var indicator = host.Tabs.Children[0].GetVisualTreeDescendants().OfType<ActivityIndicator>().Single();
		// The first load has to end before watching, or its own indicator would count as shown.
		Until(() => !indicator.IsVisible);

		var shown = false;
		// shown latches true if any property change leaves the indicator visible, and the assert
		// right after Navigate relies on the navigation having raised it already.
		indicator.PropertyChanged += (s, e) => shown |= indicator.IsVisible;
		Navigate(host, Common.domain + "/historial");
		Assert.True(shown);
		Until(() => !indicator.IsVisible);
	}

	[Fact]
	public void UsrPwdStoresTheCredentialsAndAnEmptyOneRemovesBoth()
	{
		var host = Start();
		// The user name goes to preferences and the password to secure storage, which is written
		// last, so the test waits on it.
		Send(host, """{"command":"usrPwd","params":{"u":"ana","p":"secreto"}}""");
		Until(() => StandInDevice.SecureStorage.GetValueOrDefault("user_password") == "secreto");
		Assert.Equal("ana", StandInDevice.Preferences["user_name"]);

		Send(host, """{"command":"usrPwd","params":{"u":"ana","p":""}}""");
		Until(() => !StandInDevice.SecureStorage.ContainsKey("user_password"));
		Assert.False(StandInDevice.Preferences.ContainsKey("user_name"));
	}

	[Fact]
	public void HourLocalStorageSchedulesTheRemindersThatInformacionLists()
	{
		var host = Start();
		var info = (Info)host.Tabs.Children[1];
		// Returns the label texts after the "Notificaciones Programadas" heading, that is, the
		// list entries only.
		string[] Listed() => info.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text)
			.SkipWhile(t => t != "Notificaciones Programadas").Skip(1).ToArray();
		MainThread.BeginInvokeOnMainThread(() => host.Tabs.CurrentPage = info);
		Until(() => Listed().SequenceEqual(["No hay notificaciones programadas."]));

		MainThread.BeginInvokeOnMainThread(() => host.Tabs.CurrentPage = host.Tabs.Children[0]);
		// Once a time of day has passed, the reminder moves to the next day, which gives the dates
		// expected below.
		StoreHours(host, """[{"entry":"Entrada","hour":"00:00"},{"entry":"Salida","hour":"00:01"}]""");
		Send(host, """{"command":"hourLocalStorage","params":{"key":"h"}}""");
		Until(() => NotificationUtils.GetScheduledNotifications().Result.Count == 2);
		MainThread.BeginInvokeOnMainThread(() => host.Tabs.CurrentPage = info);
		var tomorrow = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy");
		// Entries are numbered from 1 in time order, with the date as dd/MM/yyyy and the time with
		// seconds.
		Until(() => Listed().SequenceEqual([$"1. Entrada a las {tomorrow} 00:00:00", $"2. Salida a las {tomorrow} 00:01:00"]));
	}

	[Fact]
	public async Task HoursGoToTheirNextTimeAndReplaceTheEarlierOnes()
	{
		var host = Start();
		var browser = (WebView)host.WebView.VirtualView;
		var before = DateTime.Now;
		StoreHours(host, """[{"entry":"Entrada","hour":"00:00"},{"entry":"Salida","hour":"23:59"}]""");
		await Common.ManageHoursNotifications(browser, "h");
		var first = await NotificationUtils.GetScheduledNotifications();
		// Order() compares the names and times apart from their order, which the next assert
		// checks on the time-sorted list.
		Assert.Equal(["Entrada 00:00", "Salida 23:59"], first.Select(n => $"{n.Entry} {n.dt:HH:mm}").Order());
		Assert.True(first[0].dt < first[1].dt);
		Assert.All(first, n => Assert.InRange(n.dt!.Value, before, DateTime.Now.AddDays(1)));

		// An empty entry, a missing entry and an unparsable hour are each skipped, and the earlier
		// two reminders are cancelled, so only Pausa remains.
		StoreHours(host, """[{"entry":"","hour":"10:00"},{"hour":"11:00"},{"entry":"Comida","hour":"mañana"},{"entry":"Pausa","hour":"14:00"}]""");
		await Common.ManageHoursNotifications(browser, "h");
		Assert.Equal(["Pausa 14:00"], (await NotificationUtils.GetScheduledNotifications()).Select(n => $"{n.Entry} {n.dt:HH:mm}"));

		// A null key returns before anything is cleared, so Pausa stays scheduled.
		await Common.ManageHoursNotifications(browser, null);
		Assert.Single(await NotificationUtils.GetScheduledNotifications());
	}

	[Fact]
	public void GetLocationSendsTheFixOrZerosWhenRefusedOrWithoutFix()
	{
		var host = Start();
		string SentAfter(int count)
		{
			// The app replies by running a script in the page, so the newest script once the count
			// grows is the reply.
			Send(host, """{"command":"getLocation"}""");
			Until(() => host.WebView.Scripts.Count > count);
			return host.WebView.Scripts.Last();
		}
		StandInDevice.Fix = new Location(40.4168, -3.7038);
		StandInDevice.LocationPermission = PermissionStatus.Unknown;
		StandInDevice.LocationAnswer = PermissionStatus.Denied;
		// The status starts Unknown, so the app asks and gets Denied, and zeros are sent even
		// though a fix exists.
		Assert.Contains("""G.webView.onData(\'location\', {"lat":"0","lon":"0"})""", SentAfter(0));

		StandInDevice.LocationAnswer = PermissionStatus.Granted;
		// The status was left Denied, so getting the fix shows the app asks again and uses the new
		// Granted answer.
		Assert.Contains("""G.webView.onData(\'location\', {"lat":"40.4168","lon":"-3.7038"})""", SentAfter(1));

		StandInDevice.Fix = null;
		Assert.Contains("""{"lat":"0","lon":"0"}""", SentAfter(2));
	}

	[Fact]
	public void MessagesFromAnotherServerAndRelativeUrlsAreCancelled()
	{
		var host = Start();
		// Cleared so that any user name found afterwards could only come from the message below.
		StandInDevice.Preferences.Clear();
		Navigate(host, "https://other.example/sign");
		Until(() => host.WebView.PlatformView.Url == "https://other.example/sign");
		Send(host, """{"command":"usrPwd","params":{"u":"ana","p":"secreto"}}""");
		// A relative URL is cancelled, leaving the page where it was.
		Navigate(host, "sign");
		Assert.Equal("https://other.example/sign", host.WebView.PlatformView.Url);
		// The usrPwd message came while the page was on another server, so it stored nothing.
		Assert.Empty(StandInDevice.Preferences);
	}

	[Fact]
	public void TappingEachInformacionLinkOpensItsOwnAddress()
	{
		var host = Start();
		StandInDevice.OpenedLinks.Clear();
		// The link labels are those with a tap recognizer, which is how the example finds them
		// too.
		var links = host.Tabs.Children[1].GetVisualTreeDescendants().OfType<Label>().Where(l => l.GestureRecognizers.Count > 0).ToList();
		foreach (var link in links)
			((TapGestureRecognizer)link.GestureRecognizers[0]).Command!.Execute(null);
		// Each tap opens the label's own text as the address, in tap order.
		Until(() => StandInDevice.OpenedLinks.Count == 2);
		Assert.Equal(links.Select(l => l.Text), StandInDevice.OpenedLinks);
	}
}
