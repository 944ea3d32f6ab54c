/// <summary>
/// A die face by its number.
/// </summary>
public enum DiceValue
{
    Three = 3
}
