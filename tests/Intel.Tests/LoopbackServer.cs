/*
 * The constructor finds a free port, starts the HttpListener and leaves Serve running on the
 * thread pool. Dispose closes the listener, which makes the pending GetContextAsync throw and ends
 * Serve.
 */
using System.Net;
using System.Net.Sockets;

/// <summary>Serves fixed bytes by path, each after its delay, on a free loopback port; every other path answers 404.</summary>
sealed class LoopbackServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, (byte[] Content, int DelayMilliseconds)> files = new Dictionary<string, (byte[], int)>();

    public string Address { get; }

    public LoopbackServer()
    {
        // Port 0 lets the system pick a free port. The probe is stopped so the HttpListener can
        // take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Address);
        listener.Start();
        Task.Run(Serve);
    }

    public void Add(string path, byte[] content, int delayMilliseconds = 0) => files[path] = (content, delayMilliseconds);

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            // Keys are paths without the leading slash, so Add("a.bin", ...) answers /a.bin.
            if (files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var file))
            {
                await Task.Delay(file.DelayMilliseconds);
                await context.Response.OutputStream.WriteAsync(file.Content);
            }
            else
                context.Response.StatusCode = 404;
            // Closing finishes each response, including a 404 sent with no body.
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
