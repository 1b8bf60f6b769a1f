using UnityEngine;

using Zenject;

namespace Syvovo.DebugMenu.Sample
{
	/// <summary>
	/// Debug menu sample installer to be on your scene installers
	/// </summary>
	public class DebugMenuSampleInstaller : MonoInstaller
	{
		public override void InstallBindings()
		{
			// Binds the instance already in the scene, including inactive objects, and resolves it
			// eagerly.
			Container.Bind<AdditiveDebugMenuSample>().FromComponentInHierarchy(true).AsSingle().NonLazy();
		}
	}
}
