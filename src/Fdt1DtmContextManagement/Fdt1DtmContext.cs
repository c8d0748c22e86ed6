using PELDERIX.DtmContext;
using PELDERIX.ServiceClients;

namespace PELDERIX.Fdt1DtmContextManagement
{
    /// <summary>
    /// The context of an FDT 1.1x DTM, loaded through the FDT1 provider.
    /// </summary>
    public class Fdt1DtmContext : DtmContextBase
    {
        public Fdt1DtmContext(IServiceClientProvider fdt1ServiceClientProvider, IServiceClientProvider fdt2ServiceClientProvider)
            : base(fdt1ServiceClientProvider)
        {
        }
    }

    /// <summary>
    /// The FDT 1.1x context used on CLR 2.
    /// </summary>
    public class Fdt1DtmUiContext : Fdt1DtmContext
    {
        public Fdt1DtmUiContext(IServiceClientProvider fdt1ServiceClientProvider, IServiceClientProvider fdt2ServiceClientProvider)
            : base(fdt1ServiceClientProvider, fdt2ServiceClientProvider)
        {
        }
    }
}
