/*
 * Draws a BezierSpline into a UI line renderer. When the spline reports changed anchor points,
 * Refresh samples it into a 2D point array, divides the points by a canvas-size factor worked out
 * in Awake, and shifts them so the spline's start point is the origin. It then moves this object's
 * transform to that start point and gives the renderer a copy of the array. The setters for
 * spline, sample range and smoothness rerun the refresh while the component is active and enabled,
 * and OnEnable and OnDisable add and remove the change handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace BezierSolution
{
	[ExecuteInEditMode]
	[HelpURL( "https://github.com/yasirkula/UnityBezierSolution" )]
	[AddComponentMenu( "Bezier Solution/Bezier UI Line Renderer" )]
	[RequireComponent( typeof( UILineRenderer ) )]
	public class BezierUILineRenderer : MonoBehaviour
	{
		[SerializeField]
		private BezierSpline m_spline;
		public BezierSpline spline
		{
			get { return m_spline; }
			set
			{
				if( m_spline != value )
				{
					if( m_spline )
						m_spline.onSplineChanged -= OnSplineChanged;

					m_spline = value;
					if( m_spline && isActiveAndEnabled )
					{
						// Removing the handler before adding it keeps a single handler registered
						// even if this spline was already subscribed.
						m_spline.onSplineChanged -= OnSplineChanged;
						m_spline.onSplineChanged += OnSplineChanged;

						OnSplineChanged( m_spline, DirtyFlags.RecalculateAll );
					}
				}
			}
		}

		[SerializeField, MinMaxRange( 0f, 1f )]
		private Vector2 m_splineSampleRange = new Vector2( 0f, 1f );
		public Vector2 SplineSampleRange
		{
			get { return m_splineSampleRange; }
			set
			{
				// Both ends are clamped into 0..1 before the comparison, so a value that clamps to
				// the current range causes no refresh.
				value.x = Mathf.Clamp01( value.x );
				value.y = Mathf.Clamp01( value.y );
				if( m_splineSampleRange != value )
				{
					m_splineSampleRange = value;
					if( isActiveAndEnabled )
						OnSplineChanged( m_spline, DirtyFlags.RecalculateAll );
				}
			}
		}

		[SerializeField, Header( "Line Options" ), Range( 0, 30 )]
		private int m_smoothness = 5;
		public int smoothness
		{
			get { return m_smoothness; }
			set
			{
				if( m_smoothness != value )
				{
					m_smoothness = value;
					if( isActiveAndEnabled )
						OnSplineChanged( m_spline, DirtyFlags.RecalculateAll );
				}
			}
		}

		private UILineRenderer lineRenderer;
		private Vector2[] lineRendererPoints;

		// Converting Bezier curves' anchor points from canvas space to world space is quite expensive
		// so instead of activating/deactiving canvas, we can do this manually
		Canvas canvas;
		CanvasScaler canvasScaler;
		float canvasPositionMultiplier = 1f;

		private void Awake()
		{
			RecalculateCanvasMultiplier();
		}


		void RecalculateCanvasMultiplier()
		{
			
			try
			{
				canvas = GetComponentInParent<Canvas>();
				canvasScaler = GetComponentInParent<CanvasScaler>();

				if (canvas != null && canvasScaler != null)
				{
					// Takes the smaller of the two display-to-reference ratios: for a 1920x1080
					// display and a 960x540 reference both ratios are 2, so Refresh divides every
					// point by 2. Without a parent Canvas and CanvasScaler, or when an exception
					// is thrown, the factor keeps its previous value, which starts at 1.
					canvasPositionMultiplier = Mathf.Min(
						canvas.renderingDisplaySize.x / canvasScaler.referenceResolution.x,
						canvas.renderingDisplaySize.y / canvasScaler.referenceResolution.y
					);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

		}
		private void OnEnable()
		{
			if( m_spline )
			{
				m_spline.onSplineChanged -= OnSplineChanged;
				m_spline.onSplineChanged += OnSplineChanged;

				OnSplineChanged( m_spline, DirtyFlags.RecalculateAll );
			}
		}

		private void OnDisable()
		{
			if( m_spline )
				m_spline.onSplineChanged -= OnSplineChanged;
		}

		private void OnSplineChanged( BezierSpline spline, DirtyFlags dirtyFlags )
		{
			// Only changes that include every AnchorPointsChanged bit rebuild the line; other
			// flags are ignored.
			if( ( dirtyFlags & DirtyFlags.AnchorPointsChanged ) == DirtyFlags.AnchorPointsChanged )
				Refresh( m_smoothness );
		}

		public void Refresh( int smoothness )
		{
			if( !m_spline || m_spline.Count < 2 )
				return;

			if( lineRenderer == null )
				lineRenderer = GetComponent<UILineRenderer>();

			smoothness = Mathf.Clamp( smoothness, 1, 30 );
			// Each segment contributes smoothness points. An open spline adds its end point, and a
			// loop adds the closing segment's samples instead. With 4 points and smoothness 5 this
			// gives 16 points when open or 20 when looped.
			int pointCount = ( m_spline.Count - 1 ) * smoothness;
			if( !m_spline.loop )
				pointCount++;
			else
				pointCount += smoothness;

			if( lineRendererPoints == null || lineRendererPoints.Length != pointCount )
				lineRendererPoints = new Vector2[pointCount];

			// The full range is sampled segment by segment at even local steps. Any narrower range
			// spreads pointCount samples evenly over spline-wide t instead: for 0.2..0.6 with 16
			// points, t steps by 0.4/15.
			if( m_splineSampleRange.x <= 0f && m_splineSampleRange.y >= 1f )
			{
				int index = 0;
				float pointOnSplineDistance = 1f / smoothness;
				for( int i = 0; i < m_spline.Count - 1; i++ )
				{
					BezierSpline.Segment segment = new BezierSpline.Segment( m_spline[i], m_spline[i + 1] );
					for( int j = 0; j < smoothness; j++ )
					{
						lineRendererPoints[index] = (Vector2) segment.GetPoint( j * pointOnSplineDistance );
						index++;
					}
				}

				if( !m_spline.loop )
					lineRendererPoints[pointCount - 1] = (Vector2) m_spline.GetPoint( 1f );
				else
				{
					BezierSpline.Segment segment = new BezierSpline.Segment( m_spline[m_spline.Count - 1], m_spline[0] );
					for( int j = 0; j < smoothness; j++ )
					{
						lineRendererPoints[index] = (Vector2) segment.GetPoint( j * pointOnSplineDistance );
						index++;
					}
				}
			}
			else
			{
				float stepSize = ( m_splineSampleRange.y - m_splineSampleRange.x ) / ( pointCount - 1 );
				for( int i = 0; i < pointCount; i++ )
					lineRendererPoints[i] = (Vector2) spline.GetPoint( m_splineSampleRange.x + i * stepSize );
			}

			// The spline's start point becomes this object's position, and the points, scaled the
			// same way, are made relative to it.
			Vector2 pos = (Vector2) m_spline.GetPoint(0f);
			transform.position = pos;

			pos.x /= canvasPositionMultiplier;
			pos.y /= canvasPositionMultiplier;

			for (int i = 0; i < pointCount; i++) {
				lineRendererPoints [i].x /= canvasPositionMultiplier;
				lineRendererPoints [i].y /= canvasPositionMultiplier;

				lineRendererPoints [i] -= pos;
			}

			// The renderer gets a fresh copy, so rewriting lineRendererPoints on the next refresh
			// cannot change the array it holds.
			Vector2[] clone = new Vector2[lineRendererPoints.Length];
			Array.Copy (lineRendererPoints, clone, lineRendererPoints.Length);
			lineRenderer.Points = clone;


		}
	}
}
