// Stand-in for the Plugin.LocalNotification package, which NuGet does not serve here: it keeps the
// pending requests in memory, with only what the app calls. Nothing is shown on a screen.
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification
{
	public enum NotificationRepeat { No, Daily }

	public class NotificationRequestSchedule
	{
		public DateTime? NotifyTime { get; set; }
		public NotificationRepeat RepeatType { get; set; }
	}

	public class NotificationRequest
	{
		public int NotificationId { get; set; }
		public string Title { get; set; } = "";
		public string Description { get; set; } = "";
		public NotificationRequestSchedule Schedule { get; set; } = new();
	}

	public class LocalNotificationCenter
	{
		readonly List<NotificationRequest> pending = new();

		public static LocalNotificationCenter Current { get; } = new();

		public Task<bool> Show(NotificationRequest request)
		{
			lock (pending)
			{
				pending.RemoveAll(r => r.NotificationId == request.NotificationId);
				pending.Add(request);
			}
			return Task.FromResult(true);
		}

		public Task<IList<NotificationRequest>> GetPendingNotificationList()
		{
			lock (pending)
				return Task.FromResult<IList<NotificationRequest>>(pending.ToList());
		}

		public bool CancelAll()
		{
			lock (pending)
				pending.Clear();
			return true;
		}
	}

	public static class LocalNotificationExtensions
	{
		public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
	}
}
