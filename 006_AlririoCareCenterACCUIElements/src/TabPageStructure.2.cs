namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Variable for Page structure.
    /// </summary>
    public class TabPageStructure
    {
        /// <summary>
        /// Set only when a page is given; a non-UIElement page throws on the cast.
        /// </summary>
        public System.Windows.UIElement _page;
        public TabTopButton _btn;
        public int _index;
        public bool _hideFootBtn = false;

        public string _tabName = string.Empty;
        public Alririo.CareCenter.ACCUtilities.GADefine.ActionName _pluginName;
        public Alririo.CareCenter.ACCUtilities.GADefine.ActionValue _tabNameEnum;

        public TabPageStructure(string tabName, object page, Alririo.CareCenter.ACCUtilities.GADefine.ActionName pluginName, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue tabNameEnum)
        {
            _tabName = tabName;
            _tabNameEnum = tabNameEnum;
            _pluginName = pluginName;

            if (page != null)
            {
                _page = (System.Windows.UIElement)page;
            }
        }

        /// <summary>
        /// Create the tabbutton.
        /// </summary>
        /// <param name="index">The Index of tabs.</param>
        public void CreateTabButton(int index, TabTopButton.switchTab switchEvent)
        {
            // Must run before GetTabButton or ChangeTabTitle, which would otherwise find a null
            // button.
            _btn = new TabTopButton(index, _tabName, switchEvent);
        }

        public TabTopButton GetTabButton()
        {
            return this._btn;
        }

        /// <summary>
        /// Change the name of tabs.
        /// </summary>
        /// <param name="newTabName">The name you want to chane.</param>
        public void ChangeTabTitle(string newTabName)
        {
            this._btn.ChangeTopButtonTitle(newTabName);
        }
    }
}
