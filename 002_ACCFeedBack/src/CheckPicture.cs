/*
 * Result codes PreviewWindow stores when its OK or Cancel button closes it.
 */
using System.Windows.Controls;
using System.Windows;
using System.Management;

namespace ACCFeedBack
{
    internal enum CheckPicture
    {
        OK = 100,
        Cancel = 200,
    }   
}
