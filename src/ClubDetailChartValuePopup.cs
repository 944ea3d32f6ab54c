/*
 * Fills a chart value popup with text from the parent DynamicClubInfo for the entry's position,
 * truncated to an int.
 */
using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;

public class ClubDetailChartValuePopup : ChartValuePopup
{
    public Text text;

    public override void Init(Entry entry)
    {
        LineEntry lineEntry = entry as LineEntry;
        text.text = GetComponentInParent<DynamicClubInfo>().GetTextForIndicatorPosition((int)lineEntry.Position);
    }
}
