// Stand-in for MAUI Hosting (not served here): MauiApp.CreateBuilder(), builder.Services, UseMauiApp<TApp>(),
// ConfigureFonts (fonts are not drawn: no-op), Build(). Pages and templates are made through its services.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection
    {
        IFontCollection AddFont(string filename, string alias = null);
    }

    public sealed class MauiAppBuilder
    {
        internal MauiAppBuilder()
        {
        }

        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiApp Build()
        {
            var app = new MauiApp(Services.BuildServiceProvider());
            MauiApp.Current = app;
            return app;
        }
    }

    public sealed class MauiApp : IDisposable
    {
        internal MauiApp(IServiceProvider services)
        {
            Services = services;
        }

        // The app built last: its services make pages and templates
        internal static MauiApp Current { get; set; }

        public IServiceProvider Services { get; }

        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new MauiAppBuilder();

        // An instance of type, its constructor served from the app's services
        internal static object Create(Type type)
        {
            var services = Current?.Services;
            return services != null ? ActivatorUtilities.GetServiceOrCreateInstance(services, type) : Activator.CreateInstance(type);
        }

        public void Dispose() => (Services as IDisposable)?.Dispose();
    }

    public static class FontsMauiAppBuilderExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
        {
            configureDelegate?.Invoke(new Fonts());
            return builder;
        }

        sealed class Fonts : IFontCollection
        {
            public IFontCollection AddFont(string filename, string alias = null) => this;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        // The app's Application, one for the app's life, made from its services
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder)
            where TApp : Application
        {
            builder.Services.AddSingleton<TApp>();
            builder.Services.AddSingleton<Application>(services => services.GetRequiredService<TApp>());
            return builder;
        }
    }
}
