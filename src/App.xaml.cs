using JalsaLor.Common;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.View;

using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Debug;

namespace JalsaLor.Maui
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public App(Info info)
		{
			InitializeComponent();

			//InitSettings() takes the connection to the web service as argument.  
			//It should end with the name of the web site or virtual directory that is
			//  the application.
			String basePathIIS = "http://localhost:57837/Mobile/";
			string basePathIIS_Android = "https://www.chatserver.example:57837/Mobile/";   //Individual sites in webfarm as virtual directories
			
			// Windows connects straight to the local address and every other platform uses the
			// remote one. InitSettings runs before the shell below is created, so its pages are
			// built after the base path is set.
			if (DeviceInfo.Platform == DevicePlatform.WinUI) {
				Common.Common.Settings.InitSettings(basePathIIS); // Windows connects directly
			} else {
				Common.Common.Settings.InitSettings(basePathIIS_Android); // Android connects thru proxy
			}

			// Attempt one signal on android
			// Initialize the SDK
			if (!OperatingSystem.IsWindows())
			{
				OneSignal.Debug.LogLevel = LogLevel.VERBOSE;
				OneSignal.Initialize("YOUR_ONESIGNAL_APP_ID");
			}

			MainPage = new AppShell();
            
		}

		protected override Window CreateWindow(IActivationState activationState)
		{
			var window = base.CreateWindow(activationState);

			// This gives a fixed, phone-shaped window of 415 by 850, and X = 0 pins it to the left
			// edge of the screen.
			window.Height = 850;
			window.Width = 415;
			window.X = 0;

			return window;
		}
	}
}
