/*
 * Lists results of a Windows PIN request. UnlockWindow treats Unavailable and Failed alike.
 */
using System.Runtime.CompilerServices;

namespace RdpManager.Services
{
    public enum HelloResult
    {
        
        Verified = 0,
        
        Canceled = 1,
        
        Unavailable = 2,
        
        Failed = 3,
    }
}
