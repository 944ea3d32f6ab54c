// Stand-in for the DOTween asset (DG.Tweening): the code imports the namespace and calls nothing in
// it, so the namespace holds only a marker that makes it exist for the importing assembly.
namespace DG.Tweening
{
    internal static class DOTween
    {
    }
}
