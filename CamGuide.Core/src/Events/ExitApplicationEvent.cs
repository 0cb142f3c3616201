namespace CamGuide.Core.Events
{
    using Prism.Events;

/// <summary>
/// 'ExitApplicationEvent: 是指示退出应用程序操作的事件类。
/// </summary>
public class ExitApplicationEvent : PubSubEvent
    {
    }
}
