/*
 * Zenject installer binding one GradeSelectionView made from the serialized prefab and one
 * GradeSelectionController on a new GameObject, both created eagerly.
 */
using UnityEngine;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class GradeSelectionInstaller : MonoInstaller
	{
		[SerializeField]
		private GradeSelectionView gradeSelectionViewPrefab;

		public override void InstallBindings()
		{
			Container.Bind<GradeSelectionView>().FromComponentInNewPrefab(gradeSelectionViewPrefab).AsSingle().NonLazy();
			Container.Bind<GradeSelectionController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
		}
	}
}
