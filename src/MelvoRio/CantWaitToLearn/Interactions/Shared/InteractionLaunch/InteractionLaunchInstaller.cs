/*
 * Registers the launch wiring with Zenject. It binds a factory that builds
 * InteractionLaunchCommand from an interaction id, a first-interaction flag, a bonus lives count
 * and an assessment flag. It also binds one IInteractionLauncher per launcher class, through the
 * InstallLauncher helper, so every launcher ends up under the same interface. The command receives
 * them all as a list and chooses among them by InteractionType at launch time. The generic
 * argument order of the factory binding must match the command's constructor and its Create
 * signature.
 */
using MelvoRio.CantWaitToLearn.Interactions.Hotspot.Controller;
using MelvoRio.CantWaitToLearn.Interactions.HotspotAudioCue.Controller;
using MelvoRio.CantWaitToLearn.Interactions.MG1000a;
using MelvoRio.CantWaitToLearn.Interactions.MG1000b;
using MelvoRio.CantWaitToLearn.Interactions.MG1000c;
using MelvoRio.CantWaitToLearn.Interactions.MG11000;
using MelvoRio.CantWaitToLearn.Interactions.MG15000;
using MelvoRio.CantWaitToLearn.Interactions.MG15010;
using MelvoRio.CantWaitToLearn.Interactions.MG15020;
using MelvoRio.CantWaitToLearn.Interactions.MG15030;
using MelvoRio.CantWaitToLearn.Interactions.MG16000;
using MelvoRio.CantWaitToLearn.Interactions.MG22000;
using MelvoRio.CantWaitToLearn.Interactions.MG3000;
using MelvoRio.CantWaitToLearn.Interactions.RMG110;
using MelvoRio.CantWaitToLearn.Interactions.RMG111;
using MelvoRio.CantWaitToLearn.Interactions.RMG220;
using MelvoRio.CantWaitToLearn.Interactions.RMG230;
using MelvoRio.CantWaitToLearn.Interactions.RMG280;
using MelvoRio.CantWaitToLearn.Interactions.RMG31;
using MelvoRio.CantWaitToLearn.Interactions.RMG35;
using MelvoRio.CantWaitToLearn.Interactions.RMG380;
using MelvoRio.CantWaitToLearn.Interactions.RMG390;
using MelvoRio.CantWaitToLearn.Interactions.RMG40;
using MelvoRio.CantWaitToLearn.Interactions.RMG440;
using MelvoRio.CantWaitToLearn.Interactions.RMG460;
using MelvoRio.CantWaitToLearn.Interactions.RMG512;
using MelvoRio.CantWaitToLearn.Interactions.RMG513;
using MelvoRio.CantWaitToLearn.Interactions.RMG514;
using MelvoRio.CantWaitToLearn.Interactions.RMG515;
using MelvoRio.CantWaitToLearn.Interactions.RMG516;
using MelvoRio.CantWaitToLearn.Interactions.RMG517;
using MelvoRio.CantWaitToLearn.Interactions.RMG518;
using MelvoRio.CantWaitToLearn.Interactions.RMG519;
using MelvoRio.CantWaitToLearn.Interactions.RMG520;
using MelvoRio.CantWaitToLearn.Interactions.RMG521;
using MelvoRio.CantWaitToLearn.Interactions.RMG522;
using MelvoRio.CantWaitToLearn.Interactions.RMG523;
using MelvoRio.CantWaitToLearn.Interactions.RMG524;
using MelvoRio.CantWaitToLearn.Interactions.RMG525;
using MelvoRio.CantWaitToLearn.Interactions.RMG546;
using MelvoRio.CantWaitToLearn.Quiz;
using MelvoRio.CantWaitToLearn.Interactions.SampleInteraction;
using MelvoRio.CantWaitToLearn.Interactions.WatchVideoInteraction;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.BaseInteraction;
using MelvoRio.CantWaitToLearn.Interactions.TypingInteraction;
using MelvoRio.CantWaitToLearn.Interactions.RMG640;
using MelvoRio.CantWaitToLearn.Interactions.RMG591;
using MelvoRio.CantWaitToLearn.Interactions.RMG610;
using MelvoRio.CantWaitToLearn.Interactions.RMG611;
using MelvoRio.CantWaitToLearn.Interactions.RMG615;
using MelvoRio.CantWaitToLearn.NumberInput;
using MelvoRio.CantWaitToLearn.Interactions.RMG600;

namespace MelvoRio.CantWaitToLearn.Interactions.Shared.InteractionLaunch {
	public class InteractionLaunchInstaller : Zenject.MonoInstaller {
		public override void InstallBindings() {
			// AsSingle gives one shared factory. Each Create call still builds a new command with
			// its own injected fields and its own launcher field.
			Container.BindFactory<string, bool, int, bool, InteractionLaunchCommand, InteractionLaunchCommand.Factory>().AsSingle();
			// Each call adds another IInteractionLauncher binding and replaces none. If two
			// launchers share an InteractionType, which one the command's Find picks depends on
			// the order in which the container supplies them.
			InstallLauncher<HotspotLauncher>();
			InstallLauncher<HotspotAudioCueLauncher>();
			InstallLauncher<DragAndDropLauncher>();
			InstallLauncher<QuizLauncher>();
			InstallLauncher<NumberInputLauncher>();
			InstallLauncher<SampleInteractionLauncher>();
			InstallLauncher<WatchVideoInteractionLauncher>();
			InstallLauncher<MG1000aInteractionLauncher>();
			InstallLauncher<MG1000bInteractionLauncher>();
			InstallLauncher<MG1000cInteractionLauncher>();
			InstallLauncher<MG3000InteractionLauncher>();
			// MG3010 and MG3020 have no using of their own, so they must resolve through one of
			// the namespaces imported above.
			InstallLauncher<MG3010InteractionLauncher>();
			InstallLauncher<MG3020InteractionLauncher>();
			InstallLauncher<MG11000InteractionLauncher>();
			InstallLauncher<MG11010InteractionLauncher>();
			InstallLauncher<MG11040InteractionLauncher>();
			InstallLauncher<MG11050InteractionLauncher>();
			InstallLauncher<MG15000InteractionLauncher>();
			InstallLauncher<MG15010InteractionLauncher>();
			InstallLauncher<MG15020InteractionLauncher>();
			InstallLauncher<MG15030InteractionLauncher>();
			InstallLauncher<MG16000InteractionLauncher>();
			InstallLauncher<MG22000InteractionLauncher>();
			InstallLauncher<MG22010InteractionLauncher>();
			InstallLauncher<MG22020InteractionLauncher>();
			InstallLauncher<MG22030InteractionLauncher>();
			InstallLauncher<TypingInteractionLauncher>();
			InstallLauncher<RMG31InteractionLauncher>();
			InstallLauncher<RMG35InteractionLauncher>();
			InstallLauncher<RMG40InteractionLauncher>();
			InstallLauncher<RMG110InteractionLauncher>();
			InstallLauncher<RMG111InteractionLauncher>();
			InstallLauncher<RMG220InteractionLauncher>();
			InstallLauncher<RMG230InteractionLauncher>();
			InstallLauncher<RMG280InteractionLauncher>();
			InstallLauncher<RMG380InteractionLauncher>();
			InstallLauncher<RMG390InteractionLauncher>();
			InstallLauncher<RMG440InteractionLauncher>();
			InstallLauncher<RMG460InteractionLauncher>();
			InstallLauncher<RMG512InteractionLauncher>();
			InstallLauncher<RMG513InteractionLauncher>();
			InstallLauncher<RMG514InteractionLauncher>();
			InstallLauncher<RMG515InteractionLauncher>();
			InstallLauncher<RMG516InteractionLauncher>();
			InstallLauncher<RMG517InteractionLauncher>();
			InstallLauncher<RMG518InteractionLauncher>();
			InstallLauncher<RMG519InteractionLauncher>();
			InstallLauncher<RMG520InteractionLauncher>();
			InstallLauncher<RMG521InteractionLauncher>();
			InstallLauncher<RMG522InteractionLauncher>();
			InstallLauncher<RMG523InteractionLauncher>();
			InstallLauncher<RMG524InteractionLauncher>();
			InstallLauncher<RMG525InteractionLauncher>();
			InstallLauncher<RMG546InteractionLauncher>();
			InstallLauncher<RMG591InteractionLauncher>();
			InstallLauncher<RMG610InteractionLauncher>();
			InstallLauncher<RMG611InteractionLauncher>();
			InstallLauncher<RMG615InteractionLauncher>();
			InstallLauncher<RMG640InteractionLauncher>();
			// A new interaction type needs a line here; without it Execute rejects with the "No
			// launcher available" message for that type.
			InstallLauncher<RMG600InteractionLauncher>();
		}

		/// <summary>
		/// AsCached keeps one instance per binding, so each launcher is constructed once and reused
		/// whenever the launcher list is resolved in this container.
		/// </summary>
		protected void InstallLauncher<TLauncher>() where TLauncher : IInteractionLauncher {
			// Binding to the interface rather than the concrete type is what lets
			// InteractionLaunchCommand receive all launchers together as
			// List<IInteractionLauncher>.
			Container.Bind<IInteractionLauncher>().To<TLauncher>().AsCached();
		}
	}
}
