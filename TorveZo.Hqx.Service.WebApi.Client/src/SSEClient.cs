/*
 * Reads a Server-Sent Events stream over HTTP and turns each message into an SSEMessage delivered
 * through DataReceived. Start creates a cancellation source and runs ReadTask on a new thread.
 * ReadTask connects and feeds each chunk it reads into ParseInput; on end of stream it drops the
 * connection, and on an exception it first reports to OnError. In both cases, if the reconnect
 * delay is not negative, it waits and connects again. ParseInputQueue cuts the buffered text into
 * messages at blank lines, and ParseInputMessage reads their data, id and event fields, picks a
 * type and deserializes the JSON payload. Stop cancels the token, which ends both the read loop
 * and the reconnect wait.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using TorveZo.Hqx.Service.WebApi.DataModels;

namespace TorveZo.Hqx.Service.WebApi.Client
{
    public class SSEClient
    {
        public delegate void DataReceivedHandler(object sender, SSEMessage msg);
        public delegate void ErrorHandler(object sender, Exception ex);
        public event DataReceivedHandler DataReceived;
        public event ErrorHandler OnError;

        protected CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Holds decoded text after the last complete message, so a message split across reads is
        /// parsed once its closing blank line arrives.
        /// </summary>
        protected StringBuilder _inputQueue = new StringBuilder(1024);
        protected string _url = string.Empty;
        /// <summary>
        /// Milliseconds to wait before reconnecting. Any negative value, the default, makes
        /// ReadTask try once and stop, and 0 reconnects without waiting.
        /// </summary>
        protected int _reconnectDelay = -1;

        protected SSEClient() { }

        public SSEClient(string url, int msReconnectDelay = -1)
        {
            _url = url;
            _reconnectDelay = msReconnectDelay;
        }

        public bool IsStarted
        {
            get
            {
                // False before Start, after Stop, and once ReadTask has ended and cleared the
                // source.
                return _cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
        }

        public void Start()
        {
            _cancelTokenSource = new CancellationTokenSource();
            new Thread(ReadTask).Start();
        }

        public void Stop()
        {
            if (IsStarted)
            {
                _cancelTokenSource.Cancel();
            }
        }

        public async void ReadTask()
        {
            // Keep reconnecting in a loop
            do
            {
                try
                {
                    WebRequest request = WebRequest.Create(new Uri(_url));
                    // GetResponse gives up after 2000 ms; the timeout exception goes to OnError
                    // and then to the reconnect wait.
                    request.Timeout = 2000;
                    WebResponse response = request.GetResponse();
               
                    Stream responseStream = response.GetResponseStream();

                    if (responseStream != null)
                    {
                        UTF8Encoding encoder = new UTF8Encoding();
                        byte[] rawInput = new byte[2048];
                        
                        try
                        {
                            int readCount;
                            // The token is also checked between reads, so Stop ends the loop once
                            // the current read returns.
                            while (!_cancelTokenSource.Token.IsCancellationRequested)
                            {
                                if (responseStream.CanRead)
                                {
                                    readCount = await responseStream.ReadAsync(rawInput, 0, 2048, _cancelTokenSource.Token);
                                    if (readCount > 0)
                                    {
                                        ParseInput(encoder.GetString(rawInput, 0, readCount));
                                    }
                                    else
                                    {
                                        // End of stream: the service has gone, so reconnect.
                                        break;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs on end of stream, on cancellation and on exceptions, so each
                            // connection is torn down before the next attempt.
                            request.Abort();
                            response.Close();
                            responseStream.Close();
                            responseStream.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a JSON or type check error thrown while parsing, ends
                    // this connection, is reported here, and is followed by the reconnect wait.
                    if (OnError != null)
                    {
                        OnError.Invoke(this, ex);
                    }
                }

            } while (_reconnectDelay >= 0 && WaitHandle.WaitAny(new[] { _cancelTokenSource.Token.WaitHandle }, _reconnectDelay) == WaitHandle.WaitTimeout);
            // Reached when the delay is negative, or when the token is signalled during the wait,
            // in which case WaitAny returns 0 instead of WaitTimeout.
            _cancelTokenSource.Dispose();
            _cancelTokenSource = null;
        }

        protected void ParseInput(string input)
        {
            _inputQueue.Append(input);
            ParseInputQueue();
        }

        /// <summary>
        /// Example: with "data: a\n\ndata: b" buffered, the first pass extracts "data: a\n\n"
        /// including both newlines, and "data: b" stays queued until its own "\n\n" arrives. Only a
        /// bare "\n\n" ends a message.
        /// </summary>
        protected void ParseInputQueue()
        {
            string ready = _inputQueue.ToString();
            int newMsgStart = ready.IndexOf("\n\n", StringComparison.Ordinal);

            while (newMsgStart >= 0)
            {
                string msg = ready.Substring(0, newMsgStart + 2);
                ready = ready.Length > newMsgStart + 2 ? ready.Substring(newMsgStart + 2, ready.Length - (newMsgStart + 2)) : string.Empty;
                ParseInputMessage(msg);
                newMsgStart = ready.IndexOf("\n\n", StringComparison.Ordinal);
            }
            _inputQueue = new StringBuilder(ready);
        }

        protected void ParseInputMessage(string msg)
        {
            // Type starts as Message, so a message with no event line, or with an unrecognised
            // event name, stays Message with null Data.
            SSEMessage output = new SSEMessage();
            StringBuilder data = new StringBuilder();
            string[] lines = msg.Split('\n');
            output.Type = SSEMessageType.Message;

            foreach (string s in lines)
            {
                if (s.StartsWith("data: "))
                {
                    // Each data line is appended with a line break, so multi-line JSON payloads
                    // are rejoined before deserializing.
                    data.AppendLine(s.Replace("data: ", string.Empty));
                }
                else if (s.StartsWith("id: "))
                {
                    // uint.TryParse writes 0 on failure, so a missing or unparsable id leaves Id
                    // at 0.
                    uint.TryParse(s.Replace("id: ", string.Empty).Trim(), out output.Id);
                    Console.WriteLine("Found id:  {0}", output.Id);
                }
                else if (s.StartsWith("event: "))
                {
                    // Names are matched by suffix in this order, so "event: progress" gives
                    // Progress and "event: deviceevent" gives DeviceEvent; any name ending in one
                    // of these words matches as well.
                    if (s.TrimEnd().EndsWith("progress"))
                    {
                        output.Type = SSEMessageType.Progress;
                    }
                    else if (s.TrimEnd().EndsWith("taskcompleted"))
                    {
                        output.Type = SSEMessageType.TaskCompleted;
                    }
                    else if (s.TrimEnd().EndsWith("taskevent"))
                    {
                        output.Type = SSEMessageType.TaskEvent;
                    }
                    else if (s.TrimEnd().EndsWith("deviceevent"))
                    {
                        output.Type = SSEMessageType.DeviceEvent;
                    }
                    else if (s.TrimEnd().EndsWith("error"))
                    {
                        output.Type = SSEMessageType.Error;
                    }
                    // Checked independently and last, so a name ending in " event" with a space,
                    // such as "event: task event", overrides any choice above and becomes Event.
                    if (s.TrimEnd().EndsWith(" event"))
                    {
                        output.Type = SSEMessageType.Event;
                    }
                }
            }

            // Only these four types get a payload; Message, Event and Error keep Data null.
            switch (output.Type)
            {
                case SSEMessageType.Progress:
                    StringReader reader = new StringReader(data.ToString());
                    JsonSerializer serializer = new JsonSerializer();
                    output.Data = serializer.Deserialize(reader, typeof(TaskProgress));
                    break;

                case SSEMessageType.TaskCompleted:
                    string completionJson = data.ToString();
                    // Runs before the type-aware deserializer, so any $type naming something
                    // outside the model assembly throws here before Json.NET tries to create it.
                    CheckTypeNames(completionJson, typeof(TaskCompletionData).Assembly);
                    StringReader reader2 = new StringReader(completionJson);
                    JsonSerializer serializer2 = new JsonSerializer();
                    // Auto honours $type wherever the declared type differs from the actual one,
                    // which is why the check above runs first.
                    serializer2.TypeNameHandling = TypeNameHandling.Auto;
                    output.Data = (TaskCompletionData)serializer2.Deserialize(reader2, typeof(TaskCompletionData));
                    break;

                case SSEMessageType.TaskEvent:
                    StringReader reader3 = new StringReader(data.ToString());
                    JsonSerializer serializer3 = new JsonSerializer();
                    output.Data = serializer3.Deserialize(reader3, typeof(TaskEvent));
                    break;

                case SSEMessageType.DeviceEvent:
                    StringReader reader4 = new StringReader(data.ToString());
                    JsonSerializer serializer4 = new JsonSerializer();
                    output.Data = serializer4.Deserialize(reader4, typeof(DeviceEvent));
                    break;
            }

            // Handlers run on the reading thread, so messages are delivered in the order they came.
            Console.WriteLine("Read message {0} with data: {1}", output.Type, output.Data);
            if (DataReceived != null)
            {
                DataReceived.Invoke(this, output);
            }
        }

        private static void CheckTypeNames(string json, Assembly allowed)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "$type"
                        && reader.Read() && reader.TokenType == JsonToken.String)
                    {
                        string name = (string)reader.Value;
                        int comma = name.IndexOf(',');
                        // Example: "Ns.Foo, Models" gives typeName "Ns.Foo" and assemblyName
                        // "Models". A name with no comma gives a null assemblyName, so only the
                        // type lookup applies.
                        string typeName = (comma < 0 ? name : name.Substring(0, comma)).Trim();
                        string assemblyName = comma < 0 ? null : name.Substring(comma + 1).Split(',')[0].Trim();
                        // Rejects generic or array names containing '[', any named assembly other
                        // than the allowed one, and any type that Assembly.GetType cannot find
                        // there, which it reports as null.
                        if (typeName.IndexOf('[') >= 0
                            || (assemblyName != null && assemblyName != allowed.GetName().Name)
                            || allowed.GetType(typeName) == null)
                        {
                            throw new JsonSerializationException(string.Format("Type '{0}' is not allowed here.", name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when there are no policy errors, so it accepts only certificates
        /// that pass standard validation.
        /// </summary>
        protected bool AcceptValidCertificates(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert,
                                               System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
    }

    public enum SSEMessageType
    {
        Message,
        Progress,
        TaskCompleted,
        TaskEvent,
        DeviceEvent,
        Event,
        Error
    }

    /// <summary>
    /// Id is 0 when the message had no usable id line. Data holds a TaskProgress,
    /// TaskCompletionData, TaskEvent or DeviceEvent only for the matching Type.
    /// </summary>
    public class SSEMessage
    {
        public uint Id;
        public SSEMessageType Type;
        public object Data;
    }
}
