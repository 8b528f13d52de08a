// Replacement for the SimpleHttpListener.Rx packages (not served here), with the members the app calls:
// a TcpListener turned into an observable of the HTTP requests read from its connections, and a sender
// that writes a response back on a request's connection. Real HTTP/1.1 over the socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ISimpleHttpListener.Rx.Enum;
using ISimpleHttpListener.Rx.Model;
using SimpleHttpListener.Rx.Model;

namespace ISimpleHttpListener.Rx.Enum
{
    public enum RequestType { TCP }
}

namespace ISimpleHttpListener.Rx.Model
{
    public interface IHttpRequestResponse
    {
        RequestType RequestType { get; }
        string Path { get; }
        IPEndPoint RemoteIpEndPoint { get; }
    }
}

namespace SimpleHttpListener.Rx.Model
{
    public class HttpRequest : IHttpRequestResponse
    {
        public RequestType RequestType => RequestType.TCP;
        public string Path { get; set; }
        public IPEndPoint RemoteIpEndPoint { get; set; }
        internal TcpClient Client { get; set; }
    }

    public class HttpResponse
    {
        public int StatusCode { get; set; }
        public string ResponseReason { get; set; }
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
        public Stream Body { get; set; }
    }
}

namespace SimpleHttpListener.Rx.Extension
{
    public static class Extensions
    {
        public static IPAddress GetIPv4Address(this string host) =>
            IPAddress.TryParse(host, out var address) ? address
                : Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);

        /// <summary>
        /// Starts the listener and emits each request read from an accepted connection, until the token is cancelled.
        /// </summary>
        public static IObservable<IHttpRequestResponse> ToHttpListenerObservable(this TcpListener listener, CancellationToken token) =>
            Observable.Create<IHttpRequestResponse>(async observer =>
            {
                listener.Start();
                using (token.Register(listener.Stop))
                {
                    while (!token.IsCancellationRequested)
                    {
                        var client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        // Request line: METHOD target HTTP/1.1; the headers that follow are not used.
                        // A connection reset while its request is read is dropped like a malformed one.
                        string[] requestLine;
                        try
                        {
                            requestLine = (await reader.ReadLineAsync().ConfigureAwait(false) ?? "").Split(' ');
                            while (!string.IsNullOrEmpty(await reader.ReadLineAsync().ConfigureAwait(false))) { }
                        }
                        catch (IOException)
                        {
                            requestLine = new string[0];
                        }
                        if (requestLine.Length < 3)
                        {
                            client.Dispose();
                            continue;
                        }
                        observer.OnNext(new HttpRequest
                        {
                            Path = requestLine[1].Split('?')[0],
                            RemoteIpEndPoint = (IPEndPoint)client.Client.RemoteEndPoint,
                            Client = client
                        });
                    }
                }
                observer.OnCompleted();
            });
    }
}

namespace SimpleHttpListener.Rx.Service
{
    public class HttpSender
    {
        /// <summary>
        /// Writes the status line, the headers and the body on the request's connection, then closes it.
        /// </summary>
        public async Task SendTcpResponseAsync(IHttpRequestResponse request, HttpResponse response)
        {
            using (var client = ((HttpRequest)request).Client)
            {
                var stream = client.GetStream();
                var head = new StringBuilder($"HTTP/1.1 {response.StatusCode} {response.ResponseReason}\r\n");
                foreach (var header in response.Headers)
                    head.Append($"{header.Key}: {header.Value}\r\n");
                if (response.Body != null)
                    head.Append($"Content-Length: {response.Body.Length}\r\n");
                head.Append("Connection: close\r\n\r\n");
                var bytes = Encoding.ASCII.GetBytes(head.ToString());
                await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                if (response.Body != null)
                    await response.Body.CopyToAsync(stream).ConfigureAwait(false);
            }
        }
    }
}
