// Stand-in for Xam.Plugin.Connectivity: connected when Xamarin.Essentials' stand-in reports Internet.
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Only IsConnected here; the plugin also offers ConnectivityChanged.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        class DeviceConnectivity : IConnectivity
        {
            public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public static IConnectivity Current { get; } = new DeviceConnectivity();
    }
}
