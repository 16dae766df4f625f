// Stand-in for the Windows Runtime radio, Wi-Fi and connectivity APIs that SystemPubService calls, and for the
// AsTask interop extension. This machine has no Wi-Fi adapter: the adapter list is empty.
using System.Runtime.CompilerServices;

namespace Windows.Foundation
{
    /// <summary>An awaitable operation over a task, in place of the WinRT IAsyncOperation.</summary>
    public sealed class AsyncOperation<TResult>
    {
        internal AsyncOperation(TResult result) { Inner = Task.FromResult(result); }

        internal Task<TResult> Inner { get; }

        public TaskAwaiter<TResult> GetAwaiter() => Inner.GetAwaiter();
    }
}

namespace System
{
    /// <summary>WinRT interop extensions, where System.Runtime.WindowsRuntime keeps them.</summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.AsyncOperation<TResult> operation) => operation.Inner;
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioState { Unknown, On, Off, Disabled }

    public sealed class Radio
    {
        internal Radio(RadioState state) { State = state; }

        public RadioState State { get; }
    }
}

namespace Windows.Devices.WiFi
{
    using Windows.Foundation;
    using Windows.Networking.Connectivity;

    public sealed class WiFiAdapter
    {
        private WiFiAdapter() { }

        /// <summary>The Wi-Fi adapters of this machine: none here.</summary>
        public static AsyncOperation<IReadOnlyList<WiFiAdapter>> FindAllAdaptersAsync() =>
            new AsyncOperation<IReadOnlyList<WiFiAdapter>>(new WiFiAdapter[0]);

        public NetworkAdapter NetworkAdapter { get; } = new NetworkAdapter();
        public WiFiNetworkReport NetworkReport { get; } = new WiFiNetworkReport();
    }

    public sealed class WiFiNetworkReport
    {
        public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; } = new WiFiAvailableNetwork[0];
    }

    public sealed class WiFiAvailableNetwork
    {
        public string Ssid { get; internal set; } = "";
        public byte SignalBars { get; internal set; }
    }
}

namespace Windows.Networking.Connectivity
{
    using Windows.Foundation;

    public sealed class NetworkAdapter
    {
        /// <summary>The connected profile; null when not connected.</summary>
        public AsyncOperation<ConnectionProfile> GetConnectedProfileAsync() => new AsyncOperation<ConnectionProfile>(null);
    }

    public sealed class ConnectionProfile
    {
        public WlanConnectionProfileDetails WlanConnectionProfileDetails { get; } = new WlanConnectionProfileDetails();
    }

    public sealed class WlanConnectionProfileDetails
    {
        public string GetConnectedSsid() => "";
    }
}
