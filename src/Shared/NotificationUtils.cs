/*
 * Schedules daily reminders, cancels every pending one, and reads the pending ones back as entry
 * and time records sorted by time. ManageHoursNotifications clears all reminders first and then
 * schedules one per valid hour, so ids restart at 1 on each call.
 */
using Plugin.LocalNotification;

namespace TocTime.Shared
{
	/// <summary>
	/// Entry is the request's Title, and dt is its scheduled time, which is null when the request
	/// has none.
	/// </summary>
	public record ScheduledNotification(string Entry, DateTime? dt);

	public static class NotificationUtils
	{
		public static void ClearAllNotifications() => LocalNotificationCenter.Current.CancelAll();

		/// <summary>Schedules a reminder for the entry at the given time, repeating daily.</summary>
		public static Task<bool> ScheduleNotification(int id, string entry, DateTime at) =>
			LocalNotificationCenter.Current.Show(new NotificationRequest
			{
				NotificationId = id,
				Title = entry,
				Description = $"Recuerde fichar: {entry}",
				Schedule = new NotificationRequestSchedule { NotifyTime = at, RepeatType = NotificationRepeat.Daily }
			});

		/// <summary>The pending reminders in time order.</summary>
		public static async Task<List<ScheduledNotification>> GetScheduledNotifications()
		{
			var pending = await LocalNotificationCenter.Current.GetPendingNotificationList();
			// A null dt sorts before any time because OrderBy uses the default nullable comparer.
			return pending.Select(r => new ScheduledNotification(r.Title, r.Schedule.NotifyTime)).OrderBy(n => n.dt).ToList();
		}
	}
}
