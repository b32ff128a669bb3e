// Stand-in for MAUI Core (not served here): handler mappers exist so that customisations can be appended;
// with no platform views they are never run.
namespace Microsoft.Maui
{
    public class PropertyMapper<TVirtualView, TViewHandler>
    {
        public void AppendToMapping(string key, Action<TViewHandler, TVirtualView> method)
        {
        }
    }
}

namespace Microsoft.Maui.Handlers
{
    public class SwitchHandler
    {
        public static PropertyMapper<Controls.Switch, SwitchHandler> Mapper { get; } = new PropertyMapper<Controls.Switch, SwitchHandler>();
    }
}
