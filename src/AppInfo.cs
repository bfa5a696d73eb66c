/*
 * Holds the product name used in window titles and prompts, plus FormerName.
 */
namespace RdpManager
{
    public static class AppInfo
    {
        public const string Name = "Dragon Remote Desktop";
        
        public const string FormerName = "RDP Manager";
    }
}
