/*
 * Lists results of a Windows PIN request. UnlockWindow treats Unavailable and Failed alike.
 */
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
