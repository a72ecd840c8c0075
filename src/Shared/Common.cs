using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TocTime.Shared
{
	public static class Common
	{
		public const string domain = "https://www.timeclock.example";
		public const string signTarget = "/sign";

		/// <summary>
		/// Reads the hours the user set on the page (a JSON array of {entry, hour} under the given
		/// localStorage key) and replaces the pending reminders with one a day for each of them.
		/// </summary>
		public static async Task ManageHoursNotifications(WebView browser, string? key)
		{
			if (string.IsNullOrEmpty(key))
				return;

			// The value comes back JSON-escaped, as the web view gives it
			var stored = await browser.EvaluateJavaScriptAsync($"localStorage.getItem({JsonConvert.SerializeObject(key)})");
			var hours = stored == null ? new JArray() : JArray.Parse(JsonConvert.DeserializeObject<string>($"\"{stored}\"")!);

			NotificationUtils.ClearAllNotifications();
			var id = 0;
			foreach (var item in hours)
			{
				var entry = item["entry"]?.ToString();
				if (string.IsNullOrEmpty(entry)
					|| !DateTime.TryParseExact(item["hour"]?.ToString(), "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var hour))
					continue;

				// La próxima vez que llega esa hora: hoy si aún no ha pasado, si no mañana
				var at = DateTime.Today + hour.TimeOfDay;
				if (at <= DateTime.Now)
					at = at.AddDays(1);
				await NotificationUtils.ScheduleNotification(++id, entry, at);
			}
		}
	}
}
