using System;
using System.Collections.Generic;

namespace Alririo.CareCenter.Plugin
{
    /// <summary>
    /// Base for feature plugins. A subclass supplies its tile, its page and its name, and may
    /// override the optional settings and tuning hooks.
    /// </summary>
    public abstract class ACCPlugin
    {
        public delegate void SpecialReloadUI(PluginType pt);

        protected ACCPlugin()
        {
        }

        public enum ModelType
        {
            Consumer,
            Commercial
        }

        public enum PluginType
        {
            MySystem,
            CheckUp,
            TuneUp,
            Update,
            Support,
            MainUI,
            SystemInfo,
            ControlPanel,
            NewsCenter,
            AppCenter,
            QuickLaunch,
            SoftwareAssembler,
            AOM_Agent,
            eRecovery,
            HWMonitoring
        }

        public enum TileSize
        {
            Template_2x3,
            Template_2x2,
            Template_3x1,
            Template_2x1,
            Template_1x1,
            Defaule
        }

        private SpecialReloadUI _reloadHandler = null;

        public PluginEventTypeHandler PluginEvent;

        /// <summary>
        /// Lock-free add and remove: the combine is retried until no other thread has replaced the
        /// handler between the read and the exchange.
        /// </summary>
        public event SpecialReloadUI _reloadEvent
        {
            add
            {
                SpecialReloadUI evRe = _reloadHandler;
                SpecialReloadUI evTmp;
                do
                {
                    evTmp = evRe;
                    SpecialReloadUI evNew = (SpecialReloadUI)System.Delegate.Combine(evTmp, value);
                    evRe = System.Threading.Interlocked.CompareExchange(ref _reloadHandler, evNew, evTmp);
                } while (evRe != evTmp);
            }
            remove
            {
                SpecialReloadUI evRe = _reloadHandler;
                SpecialReloadUI evTmp;
                do
                {
                    evTmp = evRe;
                    SpecialReloadUI evNew = (SpecialReloadUI)System.Delegate.Remove(evTmp, value);
                    evRe = System.Threading.Interlocked.CompareExchange(ref _reloadHandler, evNew, evTmp);
                } while (evRe != evTmp);
            }
        }

        /// <summary>
        /// Invokes the handlers on the caller's thread. With no subscriber nothing is sent.
        /// </summary>
        public void SendReloadEvent(PluginType pt)
        {
            SpecialReloadUI handler = _reloadHandler;
            if (handler != null)
            {
                handler(pt);
            }
        }

        protected IACCPluginUser _pPluginUser = null;

        /// <summary>
        /// The host hands itself to the plugin, so the plugin can ask it to restore its UI.
        /// </summary>
        public void SetPluginUser(IACCPluginUser pluginUser)
        {
            _pPluginUser = pluginUser;
        }

        public abstract PluginType GetPluginType();

        // Use <c>tileSize</c> for plugin that uses different UI component common tile and live tile.
        public abstract object GetUITile(TileSize tileSize = TileSize.Defaule);

        // Use <c>parameter</c> pass parameter to the UI component.
        public abstract object GetUIComponent(string parameter = "");

        // Get plugin name of the plugin.
        public abstract string GetName();

        // Release the plugin.
        public abstract void Release();

        /// <summary>
        /// Constructors see Commercial; Loader assigns the real model type after all plugins are
        /// created.
        /// </summary>
        protected ModelType _ModelType = ModelType.Commercial;
        protected bool _bHasPage = true;

        public bool bHasPage
        {
            get { return _bHasPage; }
            set { _bHasPage = value; }
        }

        public ModelType bModelType
        {
            get { return _ModelType; }
            set { _ModelType = value; }
        }

        public virtual bool SupportEnvironment()
        {
            return true;
        }

        //For some plugins which may have a group of tiles, use GetUITiles to get Tile list from plugin
        public virtual List<Object> GetUITiles(TileSize tileSize = TileSize.Defaule)
        {
            var TileList = new List<object>();
            TileList.Add(GetUITile(tileSize));
            return TileList;
        }

        public virtual object GetNotificationSetting()
        {
            return null;
        }

        public virtual object GetSmartTuningSetting()
        {
            return null;
        }

        //If need to check plugin can be released, default to be released
        public virtual bool CanBeReleased()
        {
            return true;
        }

        public virtual void TunePerformance()
        {
        }

        public virtual bool NeedTunePerformance()
        {
            return false;
        }

        public virtual void Refresh()
        {

        }

        public virtual void ChagePluginPage(int iTilePageIndex)
        {

        }
    }

}
