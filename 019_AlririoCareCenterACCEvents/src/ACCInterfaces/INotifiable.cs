namespace Alririo.CareCenter.ACCInterfaces
{
    /// <summary>
    /// Marks an object that raised a notice and can be handed to NotifyEventArgs as its notifier.
    /// </summary>
    public interface INotifiable
    {
    }
}
