// Stand-ins for the host pieces that MAUI on Android gives the app: its UI thread's dispatcher and
// the handler that puts a native web view under the WebView. The page runs its scripts with Jint.
using Jint;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Extensions.DependencyInjection;

namespace TocTime.Stubs
{
	/// <summary>The UI thread: each action runs at once, one at a time.</summary>
	public class StandInDispatcher : IDispatcher, IDispatcherProvider
	{
		readonly object gate = new();

		public bool IsDispatchRequired => !Monitor.IsEntered(gate);

		public bool Dispatch(Action action)
		{
			lock (gate)
				action();
			return true;
		}

		public bool DispatchDelayed(TimeSpan delay, Action action)
		{
			Task.Delay(delay).ContinueWith(_ => Dispatch(action));
			return true;
		}

		public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

		public IDispatcher? GetForCurrentThread() => this;
	}

	/// <summary>
	/// The web view: every load, the app's and the page's own, goes through Navigating and, unless
	/// cancelled, moves the page there and raises Navigated. Its page keeps a localStorage.
	/// </summary>
	public class StandInWebViewHandler : ViewHandler<IWebView, Android.Webkit.WebView>, IWebViewDelegate
	{
		static readonly PropertyMapper<IWebView, StandInWebViewHandler> Mapper = new(ViewMapper)
		{
			[nameof(IWebView.Source)] = (handler, view) => view.Source?.Load(handler),
		};

		static readonly CommandMapper<IWebView, StandInWebViewHandler> CommandMapper = new(ViewCommandMapper)
		{
			[nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, arg) =>
			{
				var request = (EvaluateJavaScriptAsyncRequest)arg!;
				handler.Scripts.Add(request.Script);
				request.SetResult(handler.RunScript(request.Script));
			},
		};

		readonly Engine page = new();

		/// <summary>The scripts the app ran in the page.</summary>
		public List<string> Scripts { get; } = new();

		public StandInWebViewHandler() : base(Mapper, CommandMapper) =>
			page.Execute("var localStorage = { items: {}, getItem: function (k) { return k in this.items ? this.items[k] : null; }, setItem: function (k, v) { this.items[k] = String(v); } };");

		protected override Android.Webkit.WebView CreatePlatformView() => new();

		/// <summary>Runs a script in the page and answers its value, or "null" on an error.</summary>
		public string RunScript(string script)
		{
			lock (page)
			{
				try
				{
					var value = page.Evaluate(script);
					return value.IsNull() || value.IsUndefined() ? "null" : value.ToString();
				}
				catch (Exception)
				{
					return "null";
				}
			}
		}

		public void LoadUrl(string? url)
		{
			if (url == null || VirtualView.Navigating(WebNavigationEvent.NewPage, url))
				return;
			PlatformView.Url = url;
			VirtualView.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);
		}

		public void LoadHtml(string? html, string? baseUrl) => throw new NotSupportedException();
	}

	/// <summary>
	/// What Android does to start the app: a UI thread, the app from MauiProgram, its window, and a
	/// native web view under the Sign page's WebView.
	/// </summary>
	public class StandInHost
	{
		public TabbedPage Tabs { get; }
		public StandInWebViewHandler WebView { get; } = new();

		public StandInHost()
		{
			DispatcherProvider.SetCurrent(new StandInDispatcher());
			var app = MauiProgram.CreateMauiApp();
			var context = new MauiContext(app.Services);
			var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
			Tabs = (TabbedPage)window.Page!;
			var browser = ((Grid)((ContentPage)Tabs.Children[0]).Content).Children.OfType<WebView>().Single();
			WebView.SetMauiContext(context);
			MainThread.BeginInvokeOnMainThread(() => browser.Handler = WebView);
		}
	}
}
