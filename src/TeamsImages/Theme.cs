/*
 * Three visual themes with fixed integer values zero through two.
 */
namespace TeamsImages
{
    public enum Theme
    {
        Office2010 = 0,
        Office2013 = 1,
        Windows8 = 2
    }
}
