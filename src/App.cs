/*
 * Builds the app's only window: a tab page holding the Sign and Info pages, with bar colours
 * chosen for a light or dark theme. The constructor also hooks process-wide handlers for unhandled
 * exceptions and unobserved task exceptions.
 */
using System;
using Android.Content.Res;

namespace TocTime
{
    public class App : Application
    {
        public App()
        {
            // Registra manejadores de excepciones no controladas
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception as observed stops it from being escalated when the faulted
            // task is finalized.
            e.SetObserved();
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            // Crear un TabbedPage con las páginas "Fichar" e "Información"
            var tabbedPage = new TabbedPage();

            bool IsDarkTheme()
            {
                bool isDark = Application.Current?.UserAppTheme == AppTheme.Dark;
                if (Application.Current?.UserAppTheme == AppTheme.Unspecified)
                {
                    var activity = Platform.CurrentActivity;
                    if (activity != null)
                    {
                        var uiMode = activity.Resources?.Configuration?.UiMode;
                        // With no explicit app theme, the Android night-mode bits decide.
                        // NightMask isolates them from the other UiMode bits, and a missing
                        // configuration defaults to NightNo, which gives light.
                        isDark = (uiMode.GetValueOrDefault(UiMode.NightNo) & UiMode.NightMask) == UiMode.NightYes;
                    }
                }
                return isDark;
            }

            bool darkMode = IsDarkTheme();

            // Configurar colores del TabBar
            tabbedPage.BarTextColor = darkMode ? Colors.White : Colors.Black;
            // The theme is read once, when the window is created, so the bar colours stay as they
            // are if the theme changes later.
            tabbedPage.BarBackgroundColor = darkMode ? Color.FromArgb("#333333") : Color.FromArgb("#F5F5F5");

            // Añadir las páginas
            tabbedPage.Children.Add(new Sign { Title = "Fichar" });
            tabbedPage.Children.Add(new Info { Title = "Información" });

            return new Window(tabbedPage);
        }
    }
}
