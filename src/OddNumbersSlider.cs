using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slider over whole numbers whose value is read as an odd number: an even position counts as the
/// odd number above it.
/// </summary>
public class OddNumbersSlider : MonoBehaviour
{
    [SerializeField] private Slider slider;

    public int Value
    {
        get
        {
            int value = (int)slider.value;
            return value % 2 == 0 ? value + 1 : value;
        }
    }
}
