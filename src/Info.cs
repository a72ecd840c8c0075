/*
 * Builds an information tab with a themed heading, a fixed card of guidance text with tappable
 * links, and a second card listing scheduled notifications. The constructor lays out the static
 * content once and keeps the second card's inner stack in a field. Each time the page appears,
 * OnAppearing empties that stack back to its heading and awaits
 * NotificationUtils.GetScheduledNotifications. It then adds one numbered card per entry, or a grey
 * placeholder when there are none. Only the heading colour follows the theme; the cards keep a
 * light background with black text.
 */
using Android.Content.Res;
using TocTime.Shared;

namespace TocTime;

public class Info : ContentPage
{
	/// <summary>
	/// Inner stack of the notifications card. Its first child is always the card heading, and
	/// OnAppearing relies on that when it rebuilds the list.
	/// </summary>
	private VerticalStackLayout _notificationsLayout;

    public Info()
	{
		InitializeContent();
	}

	/// <summary>
	/// Returns white for a dark theme and black otherwise. An explicit Dark app theme counts as
	/// dark, while an unspecified theme falls back to the current activity's Android night-mode
	/// bits; with no activity or configuration, the result is black.
	/// </summary>
	Color GetTitleTextColor()
	{
        bool IsDarkTheme()
        {
            bool isDark = Application.Current?.UserAppTheme == AppTheme.Dark;
            if (Application.Current?.UserAppTheme == AppTheme.Unspecified)
            {
                var activity = Platform.CurrentActivity;
                if (activity != null)
                {
                    var uiMode = activity.Resources?.Configuration?.UiMode;
                    isDark = (uiMode.GetValueOrDefault(UiMode.NightNo) & UiMode.NightMask) == UiMode.NightYes;
                }
            }
            return isDark;
        }

        bool darkMode = IsDarkTheme();
		if (darkMode)
			return Colors.White;
		else
			return Colors.Black;
	}

    void InitializeContent()
	{
        // The heading colour is evaluated only here, during construction, so it reflects the theme
        // at that moment.
        var titleLabel = new Label
        {
            Text = "Información de TocTime",
            FontSize = 24,
            FontAttributes = FontAttributes.Bold,
            TextColor = GetTitleTextColor(),
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 10, 0, 20)
        };

        // Agrupación 1: Mensajes dentro de un Border con margen lateral
        var messagesBorder = new Border
        {
            BackgroundColor = Color.FromArgb("#F5F5F5"),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Padding = new Thickness(15),
            Margin = new Thickness(10, 0, 10, 20),
            Shadow = new Shadow { Radius = 10, Opacity = 0.3f, Offset = new Point(2, 2) },
            Content = new VerticalStackLayout
            {
                Spacing = 10,
                Children =
                {
	                new Label
	                {
		                Text = "Esta App es solo para empleados.",
		                FontSize = 16,
		                FontAttributes = FontAttributes.Bold,
		                TextColor = Colors.Black
	                },
	                new Label
	                {
		                Text = "Si es Empresa o Gestor, puede solicitar una demo en:",
		                FontSize = 14,
		                TextColor = Colors.Black
	                },
	                new Label
	                {
		                Text = "https://www.vendor.example/es/registro-toctime-es/",
		                FontSize = 14,
		                TextColor = Colors.Blue,
		                GestureRecognizers =
		                {
			                new TapGestureRecognizer
			                {
				                // Tapping hands the address shown in this label to
				                // Launcher.OpenAsync, which lets the system open it outside the
				                // app.
				                Command = new Command(async () =>
				                {
					                await Launcher.OpenAsync("https://www.vendor.example/es/registro-toctime-es/");
				                })
			                }
		                }
	                },
	                new Label
	                {
		                Text = "Si es un empleado, debería estar registrado por su empresa y tener sus credenciales. Revise su correo.",
		                FontSize = 14,
		                TextColor = Colors.Black
	                },
	                new Label
	                {
		                Text = "Si no las tiene, es posible que haya recibido un enlace para registrarse usted mismo.",
		                FontSize = 14,
		                TextColor = Colors.Black
	                },
	                new Label
	                {
		                Text = "Una vez disponga del usuario y contraseña, podrá fichar mediante esta app o en:",
		                FontSize = 14,
		                TextColor = Colors.Black
	                },
	                new Label
	                {
		                Text = "https://www.timeclock.example/sign",
		                FontSize = 14,
		                TextColor = Colors.Blue,
		                GestureRecognizers =
		                {
			                new TapGestureRecognizer
			                {
				                // Same tap-to-open pattern as the first link, for the second
				                // address.
				                Command = new Command(async () =>
				                {
					                await Launcher.OpenAsync("https://www.timeclock.example/sign");
				                })
			                }
		                }

	                }
                }
            }
        };

        // Agrupación 2: Notificaciones Programadas dentro de un Border con margen lateral
        var notificationsBorder = new Border
        {
            BackgroundColor = Color.FromArgb("#F5F5F5"),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Padding = new Thickness(15),
            Margin = new Thickness(10, 0, 10, 20),
            Shadow = new Shadow { Radius = 10, Opacity = 0.3f, Offset = new Point(2, 2) },
            Content = _notificationsLayout = new VerticalStackLayout { Spacing = 10 }
        };

        // Agregar título de notificaciones
        var notificationsTitle = new Label
        {
            Text = "Notificaciones Programadas",
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Black
        };
        // _notificationsLayout was assigned inside the border initializer, and that assignment's
        // value also became the border's Content. Adding the title here therefore places it inside
        // the visible card as its first child.
        _notificationsLayout.Children.Add(notificationsTitle);

        // Layout principal con padding externo
        var mainLayout = new VerticalStackLayout
        {
            Padding = new Thickness(10),
            Spacing = 10,
            Children =
            {
                titleLabel,
                messagesBorder,
                notificationsBorder
            }
        };

        // Agregar el layout al contenido de la página con un ScrollView
        Content = new ScrollView
        {
            Content = mainLayout
        };
    }

    // Sobrescribir OnAppearing para actualizar las notificaciones cuando la página se muestra
    protected override async void OnAppearing()
    {
        // Runs each time the page is shown, so the list below is rebuilt from scratch rather than
        // appended to.
        base.OnAppearing();

        // Mantener el título y limpiar las notificaciones existentes
        var title = _notificationsLayout?.Children[0];
        // Children[0] needs at least one child, which InitializeContent guarantees. Clearing
        // removes the previous run's cards or placeholder, and the captured heading is re-added so
        // it stays at index 0 for the next refresh.
        _notificationsLayout?.Children.Clear();
        _notificationsLayout?.Children.Add(title);

        // Leer notificaciones programadas
        var notifications = await NotificationUtils.GetScheduledNotifications();

        // Entries are numbered from 1: Select pairs each notification with its zero-based position
        // plus one, so three notifications show as 1., 2. and 3.
        if (notifications.Count > 0)
        {
            // Mostrar cada notificación en un Border
            foreach (var (index, notification) in notifications.Select((n, i) => (i + 1, n)))
            {
                // Each card shows the entry text and its time as day/month/year with a 24-hour
                // clock. A notification whose dt is null shows Desconocida instead of a time.
                var notificationBorder = new Border
                {
                    BackgroundColor = Colors.White,
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
                    Padding = new Thickness(10),
                    Margin = new Thickness(0, 5),
                    Shadow = new Shadow { Radius = 5, Opacity = 0.2f, Offset = new Point(1, 1) },
                    Content = new Label
                    {
                        Text = $"{index}. {notification.Entry} a las {notification.dt?.ToString("dd/MM/yyyy HH:mm:ss") ?? "Desconocida"}",
                        FontSize = 14,
                        TextColor = Colors.Black
                    }
                };
                // Cards follow the heading in the order the returned list holds them.
                _notificationsLayout?.Children.Add(notificationBorder);
            }
        }
        else
        {
            // Mostrar mensaje si no hay notificaciones
            var noNotificationsLabel = new Label
            {
                Text = "No hay notificaciones programadas.",
                FontSize = 14,
                TextColor = Colors.Gray,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10)
            };
            // The placeholder sits in the same stack as the cards, so the next appearance clears
            // it along with them.
            _notificationsLayout?.Children.Add(noNotificationsLabel);
        }
    }
}
