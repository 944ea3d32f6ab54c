/*
 * Popup shown for a chart entry; subclasses override Init to fill it.
 */
using UnityEngine;

namespace AwesomeCharts
{
	public class ChartValuePopup : MonoBehaviour
	{
		public virtual void Init(Entry entry) { }
	}
}
