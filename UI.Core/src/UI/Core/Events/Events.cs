/*
 * Declares Prism PubSubEvent types that are published and subscribed through the event aggregator.
 * Each class is an event identity whose generic argument is its payload; the non-generic ones
 * carry no payload.
 */
namespace UI.Core.Events
{
    using CamGuide.Core.Data;
    using velvaLix;
    using Prism.Events;

    public class ActiveFeatureLayoutEvent : PubSubEvent<string>
    {
    }

    public class ActiveOutputLayoutEvent : PubSubEvent<string>
    {
    }

    public class AddLayoutDocumentEvent : PubSubEvent<DeviceNode>
    {
    }

    public class CameraDiscoveryEvent : PubSubEvent
    {
    }

    public class ClosedLayoutDocumentEvent : PubSubEvent<string>
    {
    }

    public class CloseLayoutDocumentEvent : PubSubEvent<string>
    {
    }

    public class RefreshDeviceNodeDataEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Payload of RibbonCommandEvent. CommandTarget starts as an empty string, so subscribers get a
    /// non-null target unless a publisher sets null.
    /// </summary>
    public class CommandData
    {
        public CommandType CommandType { get; set; }
        public string CommandTarget { get; set; } = string.Empty;
    }

    public class RibbonCommandEvent : PubSubEvent<CommandData>
    {
    }
    
    public class SearchDeviceParameterEvent : PubSubEvent
    {
    }

    public class SearchStreamParameterEvent : PubSubEvent
    {
    }

    public class SelectFeatureEvent : PubSubEvent<SolmetorParam>
    {
    }

    public class SelectLayoutDocumentEvent : PubSubEvent<DeviceNode>
    {
    }
}
