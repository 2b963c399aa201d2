/*
 * Host contract that plugins call back to fetch a UI component or restore the UI.
 */
namespace Alririo.CareCenter.Plugin
{
    public interface IACCPluginUser
    {
        object GetUIComponent();
        void RestoreUI();
    }
}
