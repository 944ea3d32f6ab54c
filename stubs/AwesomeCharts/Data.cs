// Stand-in for the part of the AwesomeCharts asset that the project's BaseChart and its charts use
// (no registry serves it): entries, data sets and chart data that hold what the code sets, and the
// axes' settings and bounds. Compiled into the game's scripts beside src/AwesomeCharts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AwesomeCharts
{
    public class Entry
    {
        public float Position { get; set; }
        public float Value { get; set; }
    }

    public class LineEntry : Entry
    {
        public LineEntry(float position, float value)
        {
            Position = position;
            Value = value;
        }
    }

    public class BarEntry : Entry
    {
    }

    public class LineDataSet
    {
        public Color LineColor;
        public Color FillColor;
        public readonly List<LineEntry> Entries = new List<LineEntry>();

        public void AddEntry(LineEntry entry)
        {
            Entries.Add(entry);
        }
    }

    /// <summary>
    /// A chart's data: its bounds are those of every entry it holds (0 when it holds none).
    /// </summary>
    public abstract class ChartData
    {
        public List<string> CustomLables = new List<string>();

        protected abstract IEnumerable<Entry> AllEntries();

        public float GetMinPosition() => AllEntries().Select(e => e.Position).DefaultIfEmpty().Min();
        public float GetMaxPosition() => AllEntries().Select(e => e.Position).DefaultIfEmpty().Max();
        public float GetMinValue() => AllEntries().Select(e => e.Value).DefaultIfEmpty().Min();
        public float GetMaxValue() => AllEntries().Select(e => e.Value).DefaultIfEmpty().Max();
    }

    public class LineChartData : ChartData
    {
        public readonly List<LineDataSet> DataSets = new List<LineDataSet>();

        protected override IEnumerable<Entry> AllEntries() => DataSets.SelectMany(d => d.Entries);
    }

    [Serializable]
    public class AxisBase
    {
        public bool AutoAxisValue = true;
        public float MinAxisValue;
        public float MaxAxisValue = 100;
        public bool DashedLine;
        public float LineThickness = 1;
        public Color LabelColor = Color.white;
    }

    [Serializable]
    public class XAxis : AxisBase
    {
        public bool ShouldDrawLines = true;
        public int LinesCount = 5;
    }

    [Serializable]
    public class YAxis : AxisBase
    {
    }

    public struct AxisBounds
    {
        public float XMin, XMax, YMin, YMax;

        public AxisBounds(float xMin, float xMax, float yMin, float yMax)
        {
            XMin = xMin;
            XMax = xMax;
            YMin = yMin;
            YMax = yMax;
        }
    }

    public enum PivotValue
    {
        BOTTOM_LEFT
    }

    [Serializable]
    public class LineChartConfig
    {
        public float ValueIndicatorSize = 10;
    }
}
