/*
 * Loads the plug-ins for the current model and S mode, keeps only those that report support for
 * this environment, and lays out their tiles in a wrap panel, each inside a Border tagged with its
 * plug-in and tile index. Clicking a tile, or a type request from the program start or pipe, swaps
 * the tile view for the plug-in's page; Back or a plug-in's RestoreUI call swaps back. Plug-ins
 * ask for their tiles to be rebuilt through the reload and tile-update events, which are
 * marshalled to the dispatcher. ReleasePlugins releases the plug-ins and drops all state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin;
using LogDebug;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.Host
{
    /// <summary>
    /// Main window: the tiles of every loaded plug-in and, on a tile's click, that plug-in's page.
    /// It is the IACCPluginUser the plug-ins go back to.
    /// </summary>
    public partial class MainWindow : Window, IACCPluginUser
    {
        public const string PluginFolder = "Plugins";

        private List<ACCPlugin> _lPlugins = new List<ACCPlugin>();
        /// <summary>
        /// Tiles per plug-in as last returned; every plug-in in _lPlugins has an entry, which
        /// ShowTiles relies on when it indexes by plug-in.
        /// </summary>
        private Dictionary<ACCPlugin, List<object>> _dictTiles = new Dictionary<ACCPlugin, List<object>>();

        public MainWindow()
        {
            InitializeComponent();
        }

        public void LoadPlugins(string tuneUpArgument)
        {
            // Stays empty when loading throws, so the window shows no tiles instead of failing.
            List<ACCPlugin> loaded = new List<ACCPlugin>();
            try
            {
                ModelType modelType = CheckEnvironment.Instance.CheckModelType();
                bool isSMode = EnvironmentHelper._Instance.Get_IS_S_Mode_Result();
                loaded = Loader.Instance.LoadPlugins(PluginFolder, modelType, isSMode);
            }
            catch (Exception ex)
            {
                Log.e("[CareCenter] LoadPlugins", ex);
            }

            foreach (ACCPlugin plugin in loaded)
            {
                bool support = false;
                try
                {
                    support = plugin.SupportEnvironment();
                }
                catch (Exception ex)
                {
                    Log.e("[CareCenter] SupportEnvironment " + plugin.GetType().FullName, ex);
                }
                if (!support)
                {
                    Log.i("[CareCenter] Not supported here: " + plugin.GetType().FullName);
                    continue;
                }

                plugin.SetPluginUser(this);
                plugin._reloadEvent += Plugin_ReloadEvent;
                plugin.PluginEvent += Plugin_PluginEvent;
                _lPlugins.Add(plugin);
                // Only the TuneUp plug-in gets the deletejunkfiles or diskdefragment argument, and
                // only when one was passed.
                if (tuneUpArgument != null && plugin.GetPluginType() == PluginType.TuneUp)
                {
                    plugin.GetUIComponent(tuneUpArgument);
                }
                _dictTiles[plugin] = plugin.GetUITiles(TileSize.Defaule);
            }

            ShowTiles();
        }

        /// <summary>
        /// Asks the given plug-ins for their tiles again and shows all tiles.
        /// </summary>
        private void ReloadTiles(Predicate<ACCPlugin> match)
        {
            foreach (ACCPlugin plugin in _lPlugins.FindAll(match))
            {
                _dictTiles[plugin] = plugin.GetUITiles(TileSize.Defaule);
            }
            ShowTiles();
        }

        private void ShowTiles()
        {
            // A plug-in may hand back the same tile objects again: free them from their old holders.
            foreach (Border old in wpTiles.Children)
            {
                old.Child = null;
            }
            wpTiles.Children.Clear();

            foreach (ACCPlugin plugin in _lPlugins)
            {
                List<object> tiles = _dictTiles[plugin];
                for (int i = 0; i < tiles.Count; i++)
                {
                    // Entries that are not UIElements are skipped, but i still counts them, so the
                    // tag keeps the plug-in's own tile numbering.
                    UIElement tile = tiles[i] as UIElement;
                    if (tile == null)
                    {
                        continue;
                    }
                    Border holder = new Border();
                    holder.Margin = new Thickness(6);
                    holder.Child = tile;
                    holder.Tag = new KeyValuePair<ACCPlugin, int>(plugin, i);
                    holder.MouseLeftButtonUp += Tile_MouseLeftButtonUp;
                    wpTiles.Children.Add(holder);
                }
            }
        }

        private void Tile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            KeyValuePair<ACCPlugin, int> tag = (KeyValuePair<ACCPlugin, int>)((Border)sender).Tag;
            ShowPage(tag.Key, string.Empty, tag.Value);
        }

        /// <summary>
        /// Shows the page of the first plug-in of this type, for the pipe record and the arguments.
        /// </summary>
        public void ShowPluginPage(PluginType type, string parameter)
        {
            ACCPlugin plugin = _lPlugins.Find(p => p.GetPluginType() == type);
            if (plugin == null)
            {
                Log.w("[CareCenter] No plug-in of type " + type);
                return;
            }
            // -1 means no tile, so ChagePluginPage is not called.
            ShowPage(plugin, parameter, -1);
        }

        private void ShowPage(ACCPlugin plugin, string parameter, int tileIndex)
        {
            // Plug-ins without a page ignore clicks and requests; the tile view stays.
            if (!plugin.bHasPage)
            {
                return;
            }
            ccPage.Content = plugin.GetUIComponent(parameter);
            if (tileIndex >= 0)
            {
                // Only after the page content is set is the clicked tile's index passed to the
                // plug-in.
                plugin.ChagePluginPage(tileIndex);
            }
            svTiles.Visibility = Visibility.Collapsed;
            dpPage.Visibility = Visibility.Visible;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            RestoreUI();
        }

        public object GetUIComponent()
        {
            return ccPage.Content;
        }

        public void RestoreUI()
        {
            // Posted through the dispatcher so any thread can call it; the switch happens after
            // the caller returns.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ccPage.Content = null;
                dpPage.Visibility = Visibility.Collapsed;
                svTiles.Visibility = Visibility.Visible;
            }));
        }

        private void Plugin_ReloadEvent(PluginType pt)
        {
            // Rebuilds the tiles of every plug-in of that type, on the UI thread.
            Dispatcher.BeginInvoke(new Action(() => ReloadTiles(p => p.GetPluginType() == pt)));
        }

        private void Plugin_PluginEvent(object source, PluginEventArgs e)
        {
            if (e.m_enEventType == PluginEventType.TileUpdate)
            {
                // Other event types are ignored; only the sending plug-in's tiles are rebuilt.
                Dispatcher.BeginInvoke(new Action(() => ReloadTiles(p => p == source)));
            }
        }

        public void ReleasePlugins()
        {
            foreach (ACCPlugin plugin in _lPlugins)
            {
                try
                {
                    // Plug-ins that refuse are skipped, and an exception from one does not stop
                    // the others.
                    if (plugin.CanBeReleased())
                    {
                        plugin.Release();
                    }
                    else
                    {
                        Log.w("[CareCenter] Cannot be released now: " + plugin.GetName());
                    }
                }
                catch (Exception ex)
                {
                    Log.e("[CareCenter] Release " + plugin.GetType().FullName, ex);
                }
            }
            // Both collections are cleared even for plug-ins that were not released.
            _lPlugins.Clear();
            _dictTiles.Clear();
        }
    }
}
