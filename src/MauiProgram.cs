/*
 * Builds the MAUI app with App as its root, registers two bundled fonts under aliases, enables the
 * local notification plugin and calls NotificationUtils.ClearAllNotifications before building.
 */
using Plugin.LocalNotification;
using TocTime.Shared;

namespace TocTime
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder()
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            builder.UseLocalNotification();
            NotificationUtils.ClearAllNotifications();

            return builder.Build();
        }
    }
}
