/*
 * Registers the debug menu manager and the panel factory with the dependency container. The
 * manager's source is chosen in the inspector, and the factory lets the manager build panels from
 * prefabs.
 */
using UnityEngine;

using Zenject;

namespace Syvovo.DebugMenu
{
	/// <summary>
	/// Debug menu installer to be on your scene installers
	/// </summary>
	public class DebugMenuInstaller : MonoInstaller
	{
		[SerializeField]
		protected DebugMenuBindingType bindAs;

		[SerializeField]
		protected GameObject debugMenuManagerPrefab;

		public override void InstallBindings()
		{
			// The binder is created once here, and the switch below only decides where the
			// instance comes from.
			var managerBinder = Container.Bind<DebugMenuManager>();

			switch (bindAs)
			{
				case DebugMenuBindingType.CreateNewPrefab:
					managerBinder
						.FromComponentInNewPrefab(debugMenuManagerPrefab)
						.AsSingle()
						.NonLazy();
					break;
				case DebugMenuBindingType.FromSceneHierarchy:
					managerBinder
						.FromComponentInHierarchy(true)
						.AsSingle()
						.NonLazy();
					break;
			}

			// PrefabFactory makes Create(prefab) instantiate the given prefab and return its
			// AbstractDebugMenuPanel component.
			Container.BindFactory<Object, AbstractDebugMenuPanel, AbstractDebugMenuPanel.Factory>()
				.FromFactory<PrefabFactory<AbstractDebugMenuPanel>>();
		}

		public enum DebugMenuBindingType
		{
			CreateNewPrefab,
			FromSceneHierarchy
		}
	}
}
