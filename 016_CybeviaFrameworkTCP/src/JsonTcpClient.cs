/*
 * Keeps one TCP connection to a broker and exchanges BrokerMessages with it as one JSON object per
 * line. ConnectAsync must run first: it opens the socket, sends a System.Register message carrying
 * the client id and starts a background receive loop. SendAsync writes a line under a write lock.
 * When a reply is wanted, it parks a TaskCompletionSource under the message's RequestId, which the
 * receive loop completes when a message with that RequestId arrives. Other incoming messages go to
 * MessageRejected when Function is "Error", otherwise to a handler registered under
 * "Component.Function", and failing that to UnhandledMessage.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace Cybevia.Framework.TCP
{
    public class JsonTcpClient : IAsyncDisposable
    {
        public const string MODULE_SYSTEM = "System";
        public const string RESPONSE = "Response";
        public string Host { get; init; } = "127.0.0.1";
        public int Port { get; init; } = 9820;

        public JsonTcpClient(string? host = null, int? port = null)
        {
            if (host != null) Host = host;
            if (port != null) Port = port.Value;
        }
        
        /// <summary>
        /// These four fields are assigned only in ConnectAsync, so it has to run before any send or
        /// receive.
        /// </summary>
        private TcpClient _tcp = null!;
        private StreamReader _reader = null!;
        private StreamWriter _writer = null!;
        private CancellationTokenSource _cts = null!;
        /// <summary>
        /// Lets one writer at a time use the stream, so lines from concurrent SendAsync calls
        /// cannot interleave.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new(1, 1);

        public event Func<BrokerMessage, Task>? MessageRejected;
        public event Func<BrokerMessage, Task>? UnhandledMessage;

        /// <summary>
        /// False before ConnectAsync, because _tcp is still null.
        /// </summary>
        public bool IsConnected => _tcp?.Connected ?? false;

        /// <summary>
        /// Entries leave either when the receive loop matches a reply or when SendAsync times out.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<BrokerMessage>> _pending
            = new();

        /// <summary>
        /// A second registration for the same module and function replaces the first.
        /// </summary>
        private ConcurrentDictionary<string, Func<BrokerMessage, Task>> _handlers = new();       
       
        public async Task ConnectAsync(string clientId, CancellationToken ct = default)
        {
            _tcp = new TcpClient();
            await _tcp.ConnectAsync(Host, Port, ct);

                _reader = new StreamReader(_tcp.GetStream(), Encoding.UTF8);
                // AutoFlush pushes each WriteLineAsync straight to the socket, and
                // UTF8Encoding(false) keeps a byte order mark off the first line.
                _writer = new StreamWriter(_tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };

                // A null clientId is sent as an empty string.
                var request = new BrokerMessage() { Component = MODULE_SYSTEM, Function = "Register", Payload = JsonSerializer.SerializeToElement(new { ClientId = clientId ?? string.Empty }) };

                await _writer.WriteLineAsync(request.ToJson());

                // Linked to ct, so cancelling the connect token later also stops the receive loop.
                _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
           
                // The loop's task is discarded, so ConnectAsync returns once the Register line is
                // written and does not wait for any reply.
                _ = Task.Run(() => ReceiveLoopAsync(_cts.Token));
            
        }

        /// <summary>
        /// In milliseconds: 500000 is 500 seconds of waiting for a reply.
        /// </summary>
        private const int _timeout = 500000;
        /// <summary>
        /// Throws when the reply has no Function, or when Function is "Error", using the TcpError
        /// message from the payload when one is present.
        /// </summary>
        public async Task InitializeComponent(string component, object? parameters = null)
        {
            var response = await SendAsync(component, "Initialize", parameters);

            if (!string.IsNullOrEmpty(response?.Function))
            {
                if (response.Function == "Error")
                    throw new ApplicationException(response.Payload.Deserialize<TcpError>()?.Message ?? "Erro desconhecido ao enviar mensagem para o servidor.");
            }
            else
            {
                throw new ApplicationException("Resultado não retornado no servidor.");
            }
        }

        public async Task SendResponse(object? parameters = null)
        {
           // With waitResponse false, no pending entry is made and the call returns as soon as the
           // line is written.
           await SendAsync(MODULE_SYSTEM, RESPONSE, parameters, waitResponse: false);           
        }

        public Task<BrokerMessage?> SendAsync(
           string module,
           string function,
           object? parameters = null,
           bool waitResponse = true,
           int timeoutMs = _timeout,
           CancellationToken ct = default)
        {
            var message = new BrokerMessage
            {
                Component = module,
                Function = function,
                Payload = parameters != null
                    ? JsonSerializer.SerializeToElement(parameters)
                    : default
            };

            return SendAsync(message, timeoutMs, waitResponse, ct);
        }

        public async Task<BrokerMessage?> SendAsync(
           BrokerMessage message,
           int timeoutMs,
           bool waitResponse = true,
           CancellationToken ct = default)
        {
            Task<BrokerMessage?>? responseTask = null;

            if (waitResponse)
            {
                // RunContinuationsAsynchronously keeps the awaiting caller's code off the receive
                // loop when TrySetResult runs.
                var tcs = new TaskCompletionSource<BrokerMessage?>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                // Registered before writing, so a fast reply cannot arrive before its entry
                // exists.
                _pending[message.RequestId] = tcs!;

                responseTask = tcs.Task;
            }

            await _writeLock.WaitAsync();
            try
            {
                await _writer.WriteLineAsync(message.ToJson());
            }
            finally
            {
                _writeLock.Release();
            }

            if (responseTask == null)
                return null;

            // Both caller cancellation and the timeout end the wait, and both surface as
            // TimeoutException.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCts.CancelAfter(timeoutMs);

            try
            {
                return await responseTask.WaitAsync(timeoutCts.Token);
            }
            catch (OperationCanceledException)
            {
                // Once removed, a late reply with this RequestId is routed like any unrequested
                // message.
                _pending.TryRemove(message.RequestId, out _);
                throw new TimeoutException("O tempo limite para a operação expirou.");
            }
        }


        /// <summary>Registra um handler para uma mensagem específica (BROADCAST).</summary>
        public void RegisterHandler(string module, string function, Func<BrokerMessage, Task> handler)
        {
            _handlers[$"{module}.{function}"] = handler;
        }

        private async Task ReceiveLoopAsync(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // WaitAsync lets cancellation end a read that is blocked, and a null line
                    // means the server closed the connection.
                    var line = await _reader.ReadLineAsync().WaitAsync(ct);
                    if (line == null) break;

                    try
                    {
                        var msg = BrokerMessage.FromJson(line);

                        // Resposta a request pendente?
                        if (_pending.TryRemove(msg.RequestId, out var tcs))
                        {
                            // A reply that matches a pending request never reaches the error event
                            // or the handlers.
                            tcs.TrySetResult(msg);
                            continue;
                        }

                        // Erro retornado
                        if (msg.Function == "Error")
                        {
                            if (MessageRejected != null)
                                await MessageRejected(msg);
                            continue;
                        }

                        // Broadcast
                        var key = $"{msg.Component}.{msg.Function}";

                        // Handlers are awaited inline, so a slow handler delays every later line,
                        // replies included.
                        if (_handlers.TryGetValue(key, out var handler))
                        {
                            await handler(msg);
                        }
                        else if (UnhandledMessage != null)
                        {
                            await UnhandledMessage(msg);
                        }
                    }
                    catch (Exception) when (!ct.IsCancellationRequested)
                    {
                        // A line that cannot be processed is skipped so the loop keeps receiving.
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // normal no cancelamento
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async ValueTask DisposeAsync()
        {
            // The loop is cancelled before the reader is disposed underneath it.
            _cts?.Cancel();
            if (_writer != null) await _writer.DisposeAsync();
            _reader?.Dispose();
            _tcp?.Close();
        }
    }

    /// <summary>
    /// Holds the payload of an "Error" reply.
    /// </summary>
    public class TcpError
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

}
