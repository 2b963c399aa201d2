using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using CommLib;

namespace ACCSupportMonitor
{
}
