// Stand-in for SimHub's styled buttons: plain WPF buttons.
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHButtonPrimary : Button
    {
    }

    public class SHButtonSecondary : Button
    {
    }
}
