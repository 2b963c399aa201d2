/*
 * Pairs an integer bitmap with a support flag, both defaulting to zero and false.
 */
namespace Library
{
    public class _SMBIOS173
    {
        public int Bitmap { get; set; }
        public bool IsFunctionSupport { get; set; }
    }
}
