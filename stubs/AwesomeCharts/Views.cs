// Stand-in for the AwesomeCharts asset's views (see Data.cs): nothing is drawn. The axis renderers
// write their bounds and labels as text, and the line chart lists each entry as a point to tap,
// which opens the chart's value popup under the chart.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace AwesomeCharts
{
    public abstract class AxisRenderer : MonoBehaviour
    {
        public float axisMinValue;
        public float axisMaxValue;

        public abstract void Invalidate();
    }

    public class XAxisRenderer : AxisRenderer
    {
        public XAxis Axis;
        public List<string> customLabelValues = new List<string>();

        public override void Invalidate()
        {
            GetComponent<Text>().text = string.Join(" ", customLabelValues);
        }
    }

    public class YAxisRenderer : AxisRenderer
    {
        public YAxis Axis;

        public override void Invalidate()
        {
            GetComponent<Text>().text = axisMinValue.ToString(CultureInfo.InvariantCulture) + ".." + axisMaxValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class ViewCreator
    {
        public GameObject InstantiateContentView(Transform parent) => View("content", parent);

        public GameObject InstantiateChartDataContainerView(Transform parent) => View("data", parent);

        public XAxisRenderer InstantiateXAxisRenderer(string name, Transform parent, PivotValue pivot) => Axis<XAxisRenderer>(name, parent);

        public YAxisRenderer InstantiateYAxisRenderer(string name, Transform parent, PivotValue pivot) => Axis<YAxisRenderer>(name, parent);

        static GameObject View(string name, Transform parent)
        {
            var view = new GameObject(name);
            view.transform.SetParent(parent, false);
            return view;
        }

        static T Axis<T>(string name, Transform parent) where T : AxisRenderer
        {
            var view = View(name, parent);
            view.AddComponent<Text>();
            return view.AddComponent<T>();
        }
    }

    /// <summary>
    /// A line chart: each data set is a line of points, each point a button showing its value.
    /// </summary>
    public class LineChart : BaseChart<LineChartData>
    {
        public LineChartConfig Config = new LineChartConfig();
        [SerializeField] private ChartValuePopup valuePopupPrefab;
        private readonly LineChartData data = new LineChartData();
        private ChartValuePopup valuePopup;

        public override LineChartData GetChartData() => data;

        protected override void OnDrawChartContent()
        {
            foreach (Transform line in chartDataContainerView.transform)
            {
                Destroy(line.gameObject);
            }
            for (int i = 0; i < data.DataSets.Count; i++)
            {
                var line = new GameObject("line" + i);
                line.transform.SetParent(chartDataContainerView.transform, false);
                foreach (var entry in data.DataSets[i].Entries)
                {
                    var point = new GameObject("point");
                    point.transform.SetParent(line.transform, false);
                    point.AddComponent<Text>().text = entry.Value.ToString(CultureInfo.InvariantCulture);
                    point.AddComponent<Button>().onClick.AddListener(() => ShowValue(entry));
                }
            }
        }

        private void ShowValue(Entry entry)
        {
            if (valuePopup != null)
            {
                Destroy(valuePopup.gameObject);
            }
            valuePopup = Instantiate(valuePopupPrefab, transform);
            valuePopup.gameObject.SetActive(true);
            valuePopup.Init(entry);
        }
    }
}
