/*
 * Declares read-only alert data: text, title, client, internal sender and notification type.
 */
namespace BLUE.Abstract.Generic
{
    public interface IAlertable
    {
        string AlertText { get; }
        Client AlertClient { get; }
        User InternalSender { get; }
        NotificationType NType { get; }
        string Title { get; }
    }
}
