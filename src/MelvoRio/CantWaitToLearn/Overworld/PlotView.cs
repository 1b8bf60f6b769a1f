/*
 * The plot id is the GameObject name, and POIs are parented directly under the plot.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class PlotView : MonoBehaviour
	{
		public string PlotId => transform.name;
		public Transform PoiParent => transform;
	}
}
