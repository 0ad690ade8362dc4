/*
 * Holds one outgoing server-sent event and renders it as wire text. The payload is serialized to
 * JSON on first use and cached, then framed with an id, an optional event name and data lines.
 * Both strings are built once per message, so every subscriber gets the same output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace TorveZo.Hqx.Service.WebApi.SSE
{
    public class SubscriberMessage
    {
        private object _data;
        private string _dataJson;
        public SubscriberEventTypes Type;
        private string _formattedOutput;
        public uint _messageId;
        private SubscriberMessage()
        {}

        public SubscriberMessage(SubscriberEventTypes type, uint messageId, object inputData)
		{
	        _data = inputData;
	        _messageId = messageId;
			Type = type;
		}

        public Object Data
        {
            get { return _data; }
        }

        public uint MessageId
        {
            get { return _messageId; }
        }

	    public string DataJson
	    {
		    get
		    {
			    // The JSON is serialized lazily and cached, so a message sent to many subscribers
			    // is serialized only once. TypeNameHandling.Auto adds $type wherever the runtime
			    // type differs from the declared one.
			    if (string.IsNullOrEmpty(_dataJson))
			    {
				    if (_data == null)
					    throw new ArgumentNullException("inputData");

				    var writer = new StringWriter();
				    var ser = new JsonSerializer { TypeNameHandling = TypeNameHandling.Auto };
				    ser.Serialize(writer, _data);
				    _dataJson = writer.ToString();
			    }

			    return _dataJson;
		    }
	    }

	    public string FormattedOutput
	    {
		    get
		    {
			    if (string.IsNullOrEmpty(_formattedOutput))
			    {
				    _formattedOutput = FormatOutput();
			    }
			    return _formattedOutput;
		    }
	    }

		private string FormatOutput()
		{
			var sb = new StringBuilder(string.Empty);

			sb.AppendLine(string.Format("id: {0}", _messageId));
			// Message events leave out the event line, so clients treat them as the default event;
			// other types send their enum name in lowercase.
			if (Type != SubscriberEventTypes.Message)
			{
				var name = Enum.GetName(typeof (SubscriberEventTypes), Type);
				if (name != null)
					sb.AppendLine(string.Format("event: {0}", name.ToLower()));
			}

			if (DataJson.Contains('\n'))
			{
				var lines = DataJson.Split('\n');
				foreach (var line in lines)
				{
					sb.AppendFormat("data: {0}\n", line);
				}
				sb.Append("\n");
			}
			else
			{
				sb.AppendFormat("data: {0}\n\n", DataJson);
			}

			return sb.ToString();
		}
	}
}
