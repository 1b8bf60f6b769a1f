/*
 * Indexes the plots and POIs of one neighborhood layout prefab and attaches POIs and exercises to
 * them at runtime. Initialize must run first, because it builds both dictionaries that the add and
 * get methods use. A press on any exercise button added through AddExerciseToPoi is passed on
 * through OnExerciseStatePress as the POI that owns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace MelvoRio.CantWaitToLearn.Overworld
{
	public class NeighborhoodLayoutView : MonoBehaviour
	{
		[SerializeField]
		protected string layoutType;
		[SerializeField]
		protected MeshRenderer movementBoundsMesh;

		protected Dictionary<string, PlotView> plots;
		protected Dictionary<string, PoiView> pois;

		public Subject<PoiView> OnExerciseStatePress { get; private set; } = new Subject<PoiView>();


		public string LayoutType => layoutType;
		public MeshRenderer MovementBoundsMesh => movementBoundsMesh;


		/// <summary>
		/// Only baked POIs are indexed here, inactive children included. Each one is initialized
		/// with its own Id. ToDictionary throws if two POIs share an Id or two plots share a
		/// PlotId.
		/// </summary>
		public void Initialize()
		{
			var initializedPoisWithZeroScore = GetComponentsInChildren<PoiView>(true).Where(poi => poi.IsBakedPoi).ToArray();

			foreach (var poi in initializedPoisWithZeroScore)
			{
				poi.Initialize(poi.Id);
			}

			// Only baked POIs are indexed here, inactive children included. Each one is
			// initialized with its own Id. ToDictionary throws if two POIs share an Id or two
			// plots share a PlotId.
			pois = initializedPoisWithZeroScore.ToDictionary(poiView => poiView.Id, poiView => poiView);

			plots = GetComponentsInChildren<PlotView>(true).ToDictionary(p => p.PlotId);
		}

		public void AddPoiToPlot(PoiView poi, string plotId)
		{
			var plot = GetPlot(plotId);

			if (plot == null)
			{
				Debug.LogError($"[{nameof(NeighborhoodLayoutView)}] Cannot find plot '{plotId}' to place POI '{poi.Id}'", this);
				return;
			}

			var poiTransform = poi.transform;
			// worldPositionStays is false, and the local position and rotation are then reset, so
			// the POI sits exactly at the plot's origin whatever its previous transform was.
			poiTransform.SetParent(plot.PoiParent, false);
			poiTransform.localPosition = Vector3.zero;
			poiTransform.localRotation = Quaternion.identity;

			// add the poi view to the POI dictionary
			pois.Add(poi.Id, poi);
		}

		/// <summary>
		/// Each call adds one click subscription, and it lasts until this layout is destroyed. A
		/// click emits the owning POI, not the exercise.
		/// </summary>
		public void AddExerciseToPoi(string poiId, SituationView situation, ExerciseStateView stateView, bool isCompleted, float areaRadius)
		{
			var poi = GetPoi(poiId);

			if (poi == null)
			{
				Debug.LogError($"[{GetType().Name}] Could not find POI '{poiId}' to add situation '{situation.CharacterId}'");
				return;
			}

			poi.AddSituation(situation, stateView, isCompleted, areaRadius);

			stateView.Button.OnClickAsObservable()
				.TakeUntilDestroy(this)
				.Subscribe(_ => OnExerciseStatePress.OnNext(poi));
		}

		/// <summary>
		/// Returns null for an unknown id. A null id throws, as Dictionary.TryGetValue does.
		/// </summary>
		public PlotView GetPlot(string plotId)
		{
			plots.TryGetValue(plotId, out var plot);
			return plot;
		}

		public PoiView GetPoi(string poiId)
		{
			pois.TryGetValue(poiId, out var poi);
			return poi;
		}
	}
}
