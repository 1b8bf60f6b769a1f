// Scene data that several scenes share: button feedback, the keypad, drag and drop, the exercise's reward views.
using System.Linq;
using Coffee.UIExtensions;
using MelvoRio.CantWaitToLearn.DragAndDrop;
using MelvoRio.CantWaitToLearn.Interactions.Shared.Keypad;
using MelvoRio.CantWaitToLearn.Rewards;
using UnityEngine;
using UnityEngine.UI;

namespace CantWaitToLearn.Host
{
    public static partial class SceneData
    {
        private static void Shared()
        {
            // The feedback's particle prefab holds its emitter as child 0, shown on the interface by a UIParticle.
            Holds<ButtonPosNegFeedback>(feedback =>
            {
                var particles = Placeholders.MakePrefab(typeof(GameObject), "ParticlesView");
                Has<UIParticle>(Child<ParticleSystem>(particles.transform, "Particle System"));
                Set(feedback, "particlesView", particles);
            });

            // The keypad's ten digit buttons, 0-9.
            Holds<KeypadView>(keypad => Set(keypad, "digitButtons",
                Enumerable.Range(0, 10).Select(digit => Child<Button>(keypad, "Digit" + digit)).ToArray()));

            // A draggable answer is an image that can be dragged; a slot an image with feedback.
            Holds<DragAndDropAnswer>(answer =>
            {
                Has<Image>(answer);
                Has<DraggableComponent>(answer);
            });
            Holds<DraggableComponent>(draggable => Has<Image>(draggable));
            Holds<DragAndDropSlot>(slot =>
            {
                Has<Image>(slot);
                Has<ButtonPosNegFeedback>(slot);
            });

            // The reward template in the collection's grid is an image.
            Holds<RewardsCollectionsSystemView>(collection =>
            {
                var template = Field<GameObject>(collection, "rewardPrefab");
                Has<Image>(template);
                Has<CanvasRenderer>(template);
            });
        }
    }
}
