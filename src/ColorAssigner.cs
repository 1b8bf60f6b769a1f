using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using MelvoRio.CantWaitToLearn.Colors;
using Zenject;

public class ColorAssigner : MonoBehaviour
{
    /// <summary>
    /// The injected provider and the serialized asset are separate sources; the code shown never
    /// reads either.
    /// </summary>
    [Inject]
    private readonly RuntimeColorProvider colorProviderInject;
    [SerializeField] private ColorProvider colorProvider;

    [SerializeField] private string colorCategory = "Gradients";
    [SerializeField] public bool SequentialColors;

    private List<GameObject> answerGameObjects = new List<GameObject>();
    private List<ColorEntryRGBA> usedColorEntries = new List<ColorEntryRGBA>();

    /// <summary>
    /// Returns an already completed task, so awaiting it adds no frame delay.
    /// </summary>
    public UniTask AddAnswerGameObject(GameObject answerGameObject)
    {
        answerGameObjects.Add(answerGameObject);
        return UniTask.CompletedTask;
    }
}
