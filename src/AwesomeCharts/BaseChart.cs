/*
 * Base for a chart component that builds its child views, keeps their size in step with its own
 * RectTransform, and redraws when its axes, size or inspector values change. At Start it deletes
 * any existing children, creates a content container with X and Y axis renderers and a data
 * container inside it, then pushes axis bounds and asks the subclass to draw. Every later redraw
 * goes through SetDirty or OnValidate, and does nothing until the views exist. Subclasses supply
 * the data and hook in through the virtual On… methods and the Instantiate… factories.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AwesomeCharts
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class BaseChart<T> : MonoBehaviour where T : ChartData
	{
		public abstract T GetChartData();
		[SerializeField] XAxis xAxis;
		public XAxis XAxis
		{
			get => xAxis;
			set
			{
				xAxis = value;
				SetDirty();
			}
		}
		[SerializeField] YAxis yAxis;
		public YAxis YAxis
		{
			get => yAxis;
			set
			{
				yAxis = value;
				SetDirty();
			}
		}

		protected XAxisRenderer xAxisRenderer;
		protected YAxisRenderer yAxisRenderer;

		protected GameObject contentView;

		protected GameObject chartDataContainerView;

		protected ViewCreator viewCreator = new ViewCreator();

		/// <summary>
		/// Starts at zero, so the first Update on a chart with a non-zero rect counts as a size
		/// change and resizes the views and redraws.
		/// </summary>
		Vector2 lastSize = new Vector2(0, 0);
		protected Vector2 GetSize()
		{
			var rect = GetComponent<RectTransform>().rect;
			return new Vector2(rect.width, rect.height);
		}

		protected virtual Vector2 GetContentSize()
		{
			return GetSize();
		}

		protected virtual void OnInstantiateViews()
		{ }

		protected virtual void OnUpdateAxis()
		{ }

		protected virtual void OnDrawChartContent()
		{ }

		protected virtual void Awake()
		{
			// Makes sure the axes are never null before Start reads them.
			if (xAxis == null) xAxis = new XAxis();
			if (yAxis == null) yAxis = new YAxis();
		}

		protected virtual void Start()
		{
			ClearEditModeObjects();
			InstantiateContentViews();
			UpdateAxis();
			OnDrawChartContent();
		}

		void ClearEditModeObjects()
		{
			var childCount = transform.childCount;
			// The count is taken once because DestroyImmediate removes each child at once, so the
			// next one is always at index 0.
			for (int i = 0; i < childCount; i++)
			{
				DestroyImmediate(transform.GetChild(0).gameObject);
			}
		}
        

		/// <summary>
		/// Guards against building the views twice, and keeps OnValidate from touching views that
		/// do not exist yet.
		/// </summary>
		bool chartInstantiated = false;
		void InstantiateContentViews()
		{
			if (chartInstantiated) return;

			contentView = InstantiateContentContainer();
			xAxisRenderer = InstantiateXAxisRenderer();
			yAxisRenderer = InstantiateYAxisRenderer();
			chartDataContainerView = InstantiateChartDataContainer();

			OnInstantiateViews();
			UpdateViewsSize();
			chartInstantiated = true;
		}

		GameObject InstantiateContentContainer()
		{
			return viewCreator.InstantiateContentView(transform);
		}

		protected virtual XAxisRenderer InstantiateXAxisRenderer()
		{
			return viewCreator.InstantiateXAxisRenderer("XAxis", contentView.transform, PivotValue.BOTTOM_LEFT);
		}

		protected virtual YAxisRenderer InstantiateYAxisRenderer()
		{
			return viewCreator.InstantiateYAxisRenderer("YAxis", contentView.transform, PivotValue.BOTTOM_LEFT);
		}

		protected virtual GameObject InstantiateChartDataContainer()
		{
			return viewCreator.InstantiateChartDataContainerView(contentView.transform);
		}

		void UpdateViewsSize()
		{
			contentView.GetComponent<RectTransform>().sizeDelta = GetSize();
			chartDataContainerView.GetComponent<RectTransform>().sizeDelta = GetSize();
			xAxisRenderer.GetComponent<RectTransform>().sizeDelta = GetSize();
			yAxisRenderer.GetComponent<RectTransform>().sizeDelta = GetSize();
		}

		protected virtual void Update()
		{
			CheckIfSizeChanged();
		}

		void CheckIfSizeChanged()
		{
			// Compares against the size seen on the previous frame.
			if (!lastSize.Equals(GetSize()))
			{
				UpdateViewsSize();
				SetDirty();
			}
			lastSize = GetSize();
		}

		public void SetDirty()
		{
			OnValidate();
		}

		void OnValidate()
		{
			// Unity can call OnValidate before Start, when the renderers and containers are still
			// null.
			if (chartInstantiated)
			{
				UpdateAxis();
				OnDrawChartContent();
				HideAllChildrenInInspector();
			}
		}

		void HideAllChildrenInInspector()
		{
			foreach (Transform o in transform)
			{
				o.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
			}
		}

		void UpdateAxis()
		{
			// With no data there are no bounds to compute, so the axes keep their previous values.
			if (GetChartData() == null) return;


			AxisBounds axisBounds = GetAxisBounds();

			xAxisRenderer.Axis = this.XAxis;
			xAxisRenderer.axisMinValue = axisBounds.XMin;
			xAxisRenderer.axisMaxValue = axisBounds.XMax;
			xAxisRenderer.customLabelValues = this.GetChartData().CustomLables;

			yAxisRenderer.Axis = this.YAxis;
			yAxisRenderer.axisMinValue = axisBounds.YMin;
			yAxisRenderer.axisMaxValue = axisBounds.YMax;

			// Runs after the bounds are set and before Invalidate, so subclasses can adjust the
			// renderers before they redraw.
			OnUpdateAxis();
			xAxisRenderer.Invalidate();
			yAxisRenderer.Invalidate();
		}

		protected AxisBounds GetAxisBounds()
		{
			float axisMinPosition = XAxis.AutoAxisValue ? GetChartData().GetMinPosition() : XAxis.MinAxisValue;
			float axisMaxPosition = XAxis.AutoAxisValue ? GetChartData().GetMaxPosition() : XAxis.MaxAxisValue;
			float axisMinValue = YAxis.AutoAxisValue ? GetChartData().GetMinValue() : YAxis.MinAxisValue;
			// Only the automatic Y maximum is rounded up; the other automatic bounds come straight
			// from the data.
			float axisMaxValue = YAxis.AutoAxisValue ? GetClosestRoundValue(GetChartData().GetMaxValue()) : YAxis.MaxAxisValue;

			return new AxisBounds(axisMinPosition, axisMaxPosition, axisMinValue, axisMaxValue);
		}

		int GetClosestRoundValue(float value)
		{
			if (value <= 0)
			{
				return 100;
			}
			// Adds 10% headroom, then keeps two leading digits for values with three or more
			// digits, or one otherwise, and bumps up by one step. For 123, 135.3 has 3 digits, so
			// 136 becomes 14×10 = 140. For 45, 49.5 rounds up to 50, which becomes 6×10 = 60. A
			// value below 1 falls through both branches, so 0.5 returns 1.
			var axisMaxValue = value * 1.1f;
			float digits = Mathf.FloorToInt(Mathf.Log10(axisMaxValue) + 1);
			var roundedAxisMaxValue = Mathf.Ceil(axisMaxValue);
			if (digits > 2)
			{
				roundedAxisMaxValue = (int)(roundedAxisMaxValue / (Mathf.Pow(10, digits - 2))) + 1;
				roundedAxisMaxValue = roundedAxisMaxValue * Mathf.Pow(10, digits - 2);

			}
			else if (digits >= 1)
			{
				roundedAxisMaxValue = (int)(roundedAxisMaxValue / (Mathf.Pow(10, digits - 1))) + 1;
				roundedAxisMaxValue = roundedAxisMaxValue * Mathf.Pow(10, digits - 1);
			}

			return (int)roundedAxisMaxValue;
		}
	}
}
