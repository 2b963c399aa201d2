/*
 * Data holder for one tab: its page, its top button, its display name and the action values it is
 * tied to.
 */
using System.Windows;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUtilities.GADefine;

namespace Alririo.CareCenter.ACCUIElements
{
    public class TabPageStructure
    {
        public UIElement _page;
        public TabTopButton _btn;
        public string _tabName = string.Empty;
        public int _index;
        public bool _hideFootBtn = false;
        public ActionValue _tabNameEnum;
        public ActionName _pluginName;

        public TabPageStructure(string tabName, object page, ActionName pluginName, ActionValue tabNameEnum)
        {
            _tabName = tabName;
            _tabNameEnum = tabNameEnum;
            _pluginName = pluginName;
            if (page != null)
            {
                // A non-null page that is not a UIElement throws InvalidCastException here; a null
                // page leaves _page null.
                _page = (UIElement)page;
            }
        }

        /// <summary>
        /// Must run before GetTabButton or ChangeTabTitle, which otherwise see a null button.
        /// </summary>
        public void CreateTabButton(int index, TabTopButton.switchTab switchEvent)
        {
            _btn = new TabTopButton(index, _tabName, switchEvent);
        }

        public TabTopButton GetTabButton()
        {
            return _btn;
        }

        public void ChangeTabTitle(string newTabName)
        {
            _btn.ChangeTopButtonTitle(newTabName);
        }
    }
}
