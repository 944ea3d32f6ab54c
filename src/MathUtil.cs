/// <summary>
/// Declares no members, so it holds neither state nor behaviour.
/// </summary>
public class MathUtil
{

}
