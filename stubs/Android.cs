// Stand-in for the Android bindings (Mono.Android) that the app names. No machine here has the
// Android workload, so these plain classes hold just the members the app reads and sets.
namespace Android.Content.Res
{
	[Flags]
	public enum UiMode { NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

	public class Configuration { public UiMode UiMode { get; set; } = UiMode.NightNo; }

	public class Resources { public Configuration? Configuration { get; } = new(); }
}

namespace Android.App
{
	public class Activity { public Content.Res.Resources? Resources { get; } = new(); }
}

namespace Android.Webkit
{
	public class WebSettings
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool DatabaseEnabled { get; set; }
	}

	public class WebChromeClient { }

	public class WebView
	{
		public WebSettings Settings { get; } = new();
		public string? Url { get; internal set; }
		public void SetWebChromeClient(WebChromeClient client) { }
		public static void SetWebContentsDebuggingEnabled(bool enabled) { }
	}
}

namespace Java.Interop { }

namespace _Microsoft.Android.Resource.Designer
{
	public class ResourceConstant { }
}
