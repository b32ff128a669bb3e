// Stand-in for MAUI Controls (not served here): the platform-specific attached properties that the app
// sets (iOS safe area), and the XAML compilation attribute; both change nothing here.
namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public sealed class iOS
    {
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        /// <summary>
        /// Only stored here; on iOS, MAUI insets the page to the safe area.
        /// </summary>
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }
}
