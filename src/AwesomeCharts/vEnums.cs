/*
 * Declares chart contracts: a bar sizing mode, an axis value formatter given its range, and line
 * and bar entry callbacks.
 */
namespace AwesomeCharts
{
    public enum BarSizingMethod
    {
        STANDARD, SIZE_TO_FIT
    }

    public interface IValueFormatter
    {
        string FormatAxisValue(float value, float min, float max);
    }

    public delegate void LineChartAction(LineEntry entry, int dataSetIndex);
    public delegate void BarChartAction(BarEntry entry, int dataSetIndex);
}
