/*
 * Binds GradeDataProvider with its interfaces as an eagerly created singleton.
 */
using Zenject;

namespace MelvoRio.CantWaitToLearn.Grades
{
	public class GradesConfigInstaller : MonoInstaller
	{
		public override void InstallBindings()
		{
			Container.BindInterfacesAndSelfTo<GradeDataProvider>().AsSingle().NonLazy();
		}
	}
}
