// Stand-in for Caliburn.Micro 1.x: the context of an action bound by name. A view-model method
// whose one parameter is an ActionExecutionContext gets the element that raised it.
using System.Windows;

namespace Caliburn.Micro
{
    public class ActionExecutionContext
    {
        public FrameworkElement Source { get; set; }
    }
}
