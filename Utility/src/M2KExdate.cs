/*
 * A date taken out of the series of a recurring server event.
 */
namespace Utility
{
    public class M2KExdate
    {
        // Unix seconds.
        public int nExdate;
    }
}
