namespace Alririo.CareCenter.ACCInterfaces
{
    /// <summary>
    /// A page in a chain of pages linked to a root, a next and a previous page.
    /// </summary>
    public interface IPage
    {
        void AddRoot(IPage root);

        void AddNext(IPage next);

        void AddPrevious(IPage previous);

        bool ShowPage();
    }
}
