using System;
using System.IO;

namespace ObreRo.Dashboard.Dratabex
{
    /// <summary>
    /// What DratabexDriverDashboardViewModel tells its page to show.
    /// </summary>
    public interface IDratabexDriverDashboardDelegate
    {
        void SetQrCode(Func<Stream> imageStreamResolver);
        void SetDriverName(string name);
    }
}
