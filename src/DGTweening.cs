// The history files import DOTween's namespace but call none of it.
namespace DG.Tweening
{
}
