/// <summary>
/// A message whose content is a number: the rate the moving player set (1004), or the amount a
/// player may add (1017).
/// </summary>
[System.Serializable]
public class PlayerRateMessageData : BaseMessageData
{
    public float content;
}
