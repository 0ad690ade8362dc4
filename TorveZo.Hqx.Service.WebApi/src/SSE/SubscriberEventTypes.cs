namespace TorveZo.Hqx.Service.WebApi.SSE
{
    /// <summary>SSE event types supported 
    /// See https://w3c.github.io/eventsource/#concept-event-stream-interpretation, 
    /// </summary>
    public enum SubscriberEventTypes
    {
        /// <summary>
        /// Names sent to live subscribers as the event field, so clients listen for these exact
        /// names.
        /// </summary>
        Message,
        Progress,
        TaskCompleted,
        TaskEvent,
        DeviceEvent,
        Event,
        Error,
    }

    /*How a user agent should react:

    event: name
    If this field is not an empty string, set the last event type to the value of field.

    data: data
    Append the value of field to data, appending a single U+000A LINE FEED (LF) character if data is not the empty string.

    id: id
    If the field value does not contain U+0000 NULL, then set the last event ID buffer to the field value. Otherwise, ignore the field.

    retry: retry
    If the field value consists of only characters in the range U+0030 DIGIT ZERO (0) to U+0039 DIGIT NINE (9), then interpret the field value as an integer in base ten, and set the event stream's reconnection time to that integer. Otherwise, ignore the field.

    Everything else, including field values with a missing colon (":") which represent the entire field name string: Ignore the field.*/
}
