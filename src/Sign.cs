using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TocTime.Shared;

namespace TocTime
{
	public class Sign : ContentPage
	{
		private readonly ActivityIndicator animation;
		private readonly WebView browser;
		CancellationTokenSource cts;
		readonly Label statusLabel;

		public Sign()
		{

			var mainLayout = new Grid();

			statusLabel = new Label { };

			browser = new WebView();
			browser.HandlerChanged += (s, e) =>
			{
				if (browser.Handler?.PlatformView is Android.Webkit.WebView nativeWebView)
				{
#if DEBUG
					Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif

					// Enable JavaScript
					var settings = nativeWebView.Settings;
					settings.JavaScriptEnabled = true;
					settings.DomStorageEnabled = true;
					settings.DatabaseEnabled = true;
					nativeWebView.SetWebChromeClient(new Android.Webkit.WebChromeClient());
				}
			};

			// Indicador de carga
			animation = new ActivityIndicator();
			animation.IsRunning = animation.IsVisible = false;
			animation.HorizontalOptions = animation.VerticalOptions = LayoutOptions.Center;
			statusLabel.IsVisible = false;
			statusLabel.Text = "Procesando...";
			statusLabel.TextColor = Colors.White;
			statusLabel.BackgroundColor = Colors.Black;
			statusLabel.HorizontalOptions = LayoutOptions.Center;

			// Overlay con el indicador de carga (overlayLayout)
			var overlayLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			overlayLayout.Children.Add(animation);
			overlayLayout.Children.Add(statusLabel);

			// Una sola fila para la grilla principal: browser y overlay superpuestos
			mainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			mainLayout.Children.Add(browser);
			Grid.SetRow(browser, 0);

			// Añadir el overlay
			mainLayout.Children.Add(overlayLayout);
			Grid.SetRow(overlayLayout, 0);

			// Configurar la página
			Content = mainLayout;

			// Suscribir eventos
			browser.Navigated += OnNavComplete;
			browser.Navigating += OnNavStart;

			// Cargar la página de fichaje
			Task.Run(async () =>
			{
				await Task.Delay(1);
				MainThread.BeginInvokeOnMainThread(() =>
				{
					browser.Source = Shared.Common.domain + Shared.Common.signTarget;
				});
			});
		}

		void OnNavComplete(object sender, WebNavigatedEventArgs e)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				ProcessIndicator(false);
			});
		}

		async void SendToJs(string command, object parameters)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				ProcessIndicator(true, "Enviando comunicación");
			});

			var serializedData = JsonConvert.SerializeObject(parameters);
			await browser.EvaluateJavaScriptAsync($"G.webView.onData('{command}', {serializedData});");

			MainThread.BeginInvokeOnMainThread(() =>
			{
				ProcessIndicator(false);
			});
		}

		void ProcessIndicator(bool enabled, string message = "")
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				if (enabled && !animation.IsVisible)
				{
					animation.IsRunning = animation.IsVisible = statusLabel.IsVisible = true;
				}
				else if (!enabled && animation.IsVisible)
				{
					animation.IsRunning = animation.IsVisible = statusLabel.IsVisible = false;
				}
				statusLabel.Text = message; // Actualizar texto
			});
		}

		void OnNavStart(object sender, WebNavigatingEventArgs e)
		{
			MainThread.BeginInvokeOnMainThread(() => { ProcessIndicator(true, "Navegando..."); });
			try
			{
				var uri = Uri.UnescapeDataString(e.Url);
				if (Uri.TryCreate(uri, UriKind.Absolute, out var url))
				{
					if (url.Scheme == "app")
					{
						if (url.Host == "message")
						{
							e.Cancel = true;
							if (IsFromSignPage())
							{
								MainThread.BeginInvokeOnMainThread(() =>
								{
									ProcessIndicator(true, "Recibiendo comunicación");
								}
								);
								var json = Uri.UnescapeDataString(url.PathAndQuery[2..]);
								_ = ProcessWebViewMessageAsync(json);
								return;
							}
						}
					}
				} else
				{
					e.Cancel = true;
				}
			}
			catch (Exception)
			{
			}
            MainThread.BeginInvokeOnMainThread(() => { ProcessIndicator(false); });
        }

		private bool IsFromSignPage()
		{
			var current = (browser.Handler?.PlatformView as Android.Webkit.WebView)?.Url;
			return Uri.TryCreate(current, UriKind.Absolute, out var page)
				&& Uri.TryCreate(Shared.Common.domain + Shared.Common.signTarget, UriKind.Absolute, out var home)
				&& Uri.Compare(page, home, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
		}

		async Task ProcessWebViewMessageAsync(string json)
		{

			try
			{
				var data = JObject.Parse(json.Replace("%23", "#"));
				await OnDataFromJsAsync(data);
            }
			catch (Exception)
			{
			}
            MainThread.BeginInvokeOnMainThread(() => { ProcessIndicator(false); });
        }

        async Task OnDataFromJsAsync(JObject? data)
        {
            if (data == null)
                return;

            var command = data["command"]?.ToString();
            if (command == null)
                return;

            var paramsToken = data["params"];
            if (paramsToken != null && paramsToken.Type != JTokenType.Null)
            {
                switch(command)
                {
                    case "usrPwd":
                        await manageCredentials(paramsToken);
                        break;

                    case "hourLocalStorage":
                        await Common.ManageHoursNotifications(browser, paramsToken["key"]?.ToString());
                        break;

                    case "saveLastSignings":
                        break;

                    default:
						// Lo ignoro
                        break;
                }
			
            }
			else
			{
				switch (command) { 
					case "getLocation":
                            await SendGeoToJs();
                        break;

                    default:
						// Lo ignoro
                        break;

                }
			}
        }

        async Task SendGeoToJs()
		{
			var (lat, lon) = ("0","0");

			MainThread.BeginInvokeOnMainThread(() =>
			{
				ProcessIndicator(true, "Comprobando acceso");
			});
			if (await CanAccessLocationAsync())
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					ProcessIndicator(true, "Accediendo al GPS");
				});
				var location = await Task.Run(async () =>
				{
					var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
					cts = new CancellationTokenSource();
					try
					{
						return await Geolocation.GetLocationAsync(request, cts.Token);
					}
					catch (Exception)
					{
						return null;
					}
				});

				if (location != null)
					(lat, lon) = (location.Latitude.ToString().Replace(",", "."), location.Longitude.ToString().Replace(",", "."));
				else
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						ProcessIndicator(true, "No se pudo acceder a la ubicación");
					});
				}
			}
			else
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					ProcessIndicator(true, "No se pudo acceder a la ubicación");
				});
			}
			SendToJs("location", new { lat, lon });
		}

		protected override void OnDisappearing()
		{
			if (cts != null && !cts.IsCancellationRequested)
				cts.Cancel();
			base.OnDisappearing();
		}

		public static async Task manageCredentials(JToken oParams)
		{
            var usr = oParams["u"]?.ToString();
            var pwd = oParams["p"]?.ToString();
            if (usr != null && pwd != null)
            {
                if (usr == "" || pwd == "")
                {
                    Preferences.Remove("user_name");
                    SecureStorage.Remove("user_password");
                }
                else
                {
                    await SecureStorage.SetAsync("user_password", pwd);
                    Preferences.Set("user_name", usr);
                }
            }
        }

		public static async Task<bool> CheckAndRequestLocationPermissionAsync()
		{
			var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
			}
			return status == PermissionStatus.Granted;
		}

		public static Task<bool> CanAccessLocationAsync()
		{
			return CheckAndRequestLocationPermissionAsync();
		}
	}
}
