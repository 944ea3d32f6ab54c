/// <summary>
/// An operation on the user's own balance (operation types 13 and 14).
/// </summary>
public class SelfOperation : OperationHistoryView
{
    public void Init(bool income, string ts, float amount, float balance)
    {
        Show(income ? "Deposit" : "Withdrawal", "", ts, amount, balance);
    }
}
