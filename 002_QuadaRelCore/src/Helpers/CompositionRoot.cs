using LightInject;
using QuadaRel.Core.Services;

namespace QuadaRel.Core.Helpers
{
    /// <summary>
    /// Registers every Core service against its interface. The ISettingsProvider instance must be
    /// registered before, since the services take it from the container when they are created.
    /// </summary>
    public class CompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.Register<IMemberService, MemberService>();
            serviceRegistry.Register<IArtikelService, ArtikelService>();
            serviceRegistry.Register<ISupplierService, SupplierService>();
            serviceRegistry.Register<IAccountService, AccountService>();
            serviceRegistry.Register<ITaxService, TaxService>();
            serviceRegistry.Register<IBookingsService, BookingsService>();
            serviceRegistry.Register<IExportService, ExportService>();
        }
    }
}
