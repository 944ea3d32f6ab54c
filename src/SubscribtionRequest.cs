/// <summary>
/// Carries only the inherited ServerRequest fields, such as user_hash.
/// </summary>
[System.Serializable]
public class SubscribtionRequest : ServerRequest
{
}
