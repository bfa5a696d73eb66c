/*
 * Lists how a remote session is shown: full screen, in a window, or across all monitors.
 */
namespace RdpManager.Models
{
    public enum DisplayMode
    {
        
        FullScreen = 0,
        
        Windowed = 1,
        
        AllMonitors = 2,
    }
}
