/*
 * Checks the plugin reload event using a minimal subclass. A send with no subscriber must not
 * throw, a subscribed handler receives the type that was sent, and after unsubscribing a further
 * send reaches nothing. As a result, only the single CheckUp value is recorded.
 */
using System.Collections.Generic;
using Alririo.CareCenter.Plugin;
using Xunit;

namespace AlririoCareCenter.Tests
{
    public class PluginReloadEventTests
    {
        /// <summary>
        /// Concrete ACCPlugin with stub overrides, used only to call SendReloadEvent.
        /// </summary>
        private class ReloadingPlugin : ACCPlugin
        {
            public override PluginType GetPluginType() { return PluginType.CheckUp; }
            public override object GetUITile(TileSize tileSize) { return null; }
            public override object GetUIComponent(string parameter) { return null; }
            public override string GetName() { return "ReloadingPlugin"; }
            public override void Release() { }
        }

        [Fact]
        public void ReloadReachesOnlyCurrentSubscribersAndIsSafeWithoutAny()
        {
            ReloadingPlugin plugin = new ReloadingPlugin();
            List<ACCPlugin.PluginType> received = new List<ACCPlugin.PluginType>();
            ACCPlugin.SpecialReloadUI handler = pt => received.Add(pt);

            // No handler is attached yet, so this call must return without a null-reference error.
            plugin.SendReloadEvent(ACCPlugin.PluginType.CheckUp);

            plugin._reloadEvent += handler;
            plugin.SendReloadEvent(ACCPlugin.PluginType.CheckUp);
            plugin._reloadEvent -= handler;
            // A different type is sent after removal, so a stale handler would show up as an extra
            // TuneUp entry.
            plugin.SendReloadEvent(ACCPlugin.PluginType.TuneUp);

            Assert.Equal(new List<ACCPlugin.PluginType> { ACCPlugin.PluginType.CheckUp }, received);
        }
    }
}
