// Plain stand-in for the maker's video environment library: only the members the program calls. It sets up nothing.
using Microsoft.Extensions.Logging;

namespace Bellarel.GStreamer.App;

public sealed class GStreamerAppEnv : IDisposable
{
    public GStreamerAppEnv(ILogger logger, string gstreamerPath, string pluginsPath, string registryPath)
    {
    }

    public void Dispose()
    {
    }
}
