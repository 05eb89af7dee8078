/*
 * Holds one shared, replaceable LightInject container for the whole app.
 */
using LightInject;

namespace QuadaRel.Core.Helpers
{
    public static class IoC_Manager
    {
        public static ServiceContainer ServiceContainer { get; set; } = new ServiceContainer();
    }
}
