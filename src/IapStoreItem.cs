/// <summary>
/// A store item bought through IStoreController.Purchase.
/// </summary>
public class IapStoreItem
{
}
