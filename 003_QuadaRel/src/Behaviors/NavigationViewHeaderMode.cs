/*
 * Enumerates the three values a NavigationView header mode setting can take.
 */
namespace QuadaRel.Behaviors
{
    public enum NavigationViewHeaderMode
    {
        Always,
        Never,
        Minimal,
    }
}
