/*
 * Lists message dialog kinds, from plain information through success, warning and error to a
 * question that needs an answer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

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
