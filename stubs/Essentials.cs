// Stand-in for the Android side of MAUI Essentials, which MAUI's net10.0 build leaves unimplemented.
// The classes are internal and carry the real names, so inside the app they take the place of MAUI's
// (warning CS0436); they read and write the stand-in device's state below.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;

namespace TocTime.Stubs
{
	/// <summary>The stand-in phone's state, which the host (example, tests) sets and reads.</summary>
	public static class StandInDevice
	{
		public static Android.App.Activity? CurrentActivity { get; set; } = new();
		public static Dictionary<string, string> Preferences { get; } = new();
		public static Dictionary<string, string> SecureStorage { get; } = new();
		/// <summary>The GPS fix; null is no fix.</summary>
		public static Location? Fix { get; set; }
		/// <summary>What the user answers when the app asks for the location permission.</summary>
		public static PermissionStatus LocationAnswer { get; set; } = PermissionStatus.Granted;
		public static PermissionStatus LocationPermission { get; set; } = PermissionStatus.Unknown;
		public static List<string> OpenedLinks { get; } = new();
	}
}

namespace Microsoft.Maui.ApplicationModel
{
	using TocTime.Stubs;

	internal static class Platform
	{
		public static Android.App.Activity? CurrentActivity => StandInDevice.CurrentActivity;
	}

	internal static class Permissions
	{
		public class LocationWhenInUse { }

		public static Task<PermissionStatus> CheckStatusAsync<T>() => Task.FromResult(StandInDevice.LocationPermission);

		public static Task<PermissionStatus> RequestAsync<T>() =>
			Task.FromResult(StandInDevice.LocationPermission = StandInDevice.LocationAnswer);
	}

	internal static class Launcher
	{
		public static Task<bool> OpenAsync(string uri)
		{
			StandInDevice.OpenedLinks.Add(uri);
			return Task.FromResult(true);
		}
	}
}

namespace Microsoft.Maui.Storage
{
	using TocTime.Stubs;

	internal static class Preferences
	{
		public static void Set(string key, string value) => StandInDevice.Preferences[key] = value;
		public static void Remove(string key) => StandInDevice.Preferences.Remove(key);
	}

	internal static class SecureStorage
	{
		public static Task SetAsync(string key, string value)
		{
			StandInDevice.SecureStorage[key] = value;
			return Task.CompletedTask;
		}

		public static bool Remove(string key) => StandInDevice.SecureStorage.Remove(key);
	}
}

namespace Microsoft.Maui.Devices.Sensors
{
	using TocTime.Stubs;

	internal static class Geolocation
	{
		public static Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
			Task.FromResult(StandInDevice.Fix);
	}
}
