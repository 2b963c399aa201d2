/*
 * Declares a toggle event delegate, a lock/unlock contract for buttons, and the three selection
 * states (normal, hover, selected) that tab buttons receive through SetSelect.
 */
using System;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    // The public delegate type.
    public delegate void ToggleEventHandler(Object sender, ToggleEventArgs e);

    interface btnInterface
    {
        void SetLock();
        void SetUnLock();
    }

    public enum selectMode
    {
        Normal = 0,
        Hover = 1,
        Select = 2
    }
}
