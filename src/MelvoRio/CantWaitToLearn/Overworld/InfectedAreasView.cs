/*
 * Collects InfectedAreaPosition components and pushes their positions, active radii and count into
 * global shader properties every frame, in edit mode as well. During play it uses the child
 * components gathered on enable. In the editor outside play mode with showAllInEditor set, it
 * re-gathers every active such component in the loaded scenes each frame. Disabling publishes a
 * count of zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Overworld
{
    [ExecuteInEditMode]
    public class InfectedAreasView : MonoBehaviour
    {
        protected const string ShaderAreasPositionsArray = "_AreasPositionsArray";
        protected const string ShaderAreasRadiusesArray = "_AreasRadiusesArray";
        protected const string ShaderAreasCount = "_AreasCount";
        protected const int MaxAreas = 20;

        /// <summary>
        /// These fixed buffers of MaxAreas entries are overwritten in place, and slots beyond the
        /// current count keep earlier values.
        /// </summary>
        readonly protected List<Vector4> areaPositions = Enumerable.Repeat(Vector4.zero, MaxAreas).ToList();
        readonly protected List<float> areaRadiuses = Enumerable.Repeat(0.0f, MaxAreas).ToList();

        protected InfectedAreaPosition[] infectedAreas;
        protected int areasCount;

        [SerializeField] protected bool showAllInEditor;

        protected bool ShowInEditor => Application.isEditor && !Application.isPlaying && showAllInEditor;

        protected void Awake()
        {
            UpdateAreas();
        }

        protected void OnEnable()
        {
            InitializeAreas();
        }

        protected void OnDisable()
        {
            ResetAreas();
        }

        [ExecuteInEditMode]
        protected void Update()
        {
            if (ShowInEditor)
            {
                InitializeAreas();
            }
            UpdateAreas();
        }

        public void InitializeAreas()
        {
            infectedAreas = GetInfectedAreas();
            areasCount = infectedAreas.Length;
        }

        public void ResetAreas()
        {
            areasCount = 0;
            UpdateAreas();
        }

        protected void UpdateAreas()
        {
            // Copies at most MaxAreas entries, so with 25 areas only the first 20 are written.
            // When areasCount is 0 the loop is skipped and only the count changes.
            for (int i = 0, count = System.Math.Min(areasCount, MaxAreas); i < count; i++)
            {
                areaPositions[i] = infectedAreas[i].Position;
                areaRadiuses[i] = infectedAreas[i].ActiveRadius;
            }

            Shader.SetGlobalInt(ShaderAreasCount, areasCount);
            Shader.SetGlobalVectorArray(ShaderAreasPositionsArray, areaPositions);
            Shader.SetGlobalFloatArray(ShaderAreasRadiusesArray, areaRadiuses);
        }

        protected InfectedAreaPosition[] GetInfectedAreas()
        {
            if (ShowInEditor)
            {
                return FindObjectsOfType<InfectedAreaPosition>();
            }
            else
            {
                return GetComponentsInChildren<InfectedAreaPosition>();
            }
        }
    }
}
