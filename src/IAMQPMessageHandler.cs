/// <summary>
/// Marks a class whose [AMQPMessageHandler] methods AMQPMessagesMainHandler may register.
/// </summary>
public interface IAMQPMessageHandler
{
}
