/*
 * Lists button styles and the light or dark skin. The lock and VPN dialogs use only the Primary
 * and Ghost buttons, for OK and Cancel actions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

namespace RdpManager.Ui
{
    public enum ButtonKind
    {
        
        Primary = 0,
        
        Connect = 1,
        
        ConnectSoft = 2,
        
        Danger = 3,
        
        DangerSoft = 4,
        
        Ghost = 5,
        
        Flat = 6,
    }
    
    public enum Skin
    {
        
        Light = 0,
        
        Dark = 1,
    }
}
