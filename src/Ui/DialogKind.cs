/*
 * Lists message dialog kinds, from plain information through success, warning and error to a
 * question that needs an answer.
 */
namespace RdpManager.Ui
{
    public enum DialogKind
    {
        
        Info = 0,
        
        Success = 1,
        
        Warning = 2,
        
        Error = 3,
        
        Question = 4,
    }
}
