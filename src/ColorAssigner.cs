using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Colors;
using Zenject;

public class ColorAssigner : MonoBehaviour
{
    /// <summary>
    /// The injected provider and the serialized asset are separate sources; AssignColors reads the
    /// injected one and falls back to the asset when nothing was injected.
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

    /// <summary>
    /// Tints the first Image of each added answer, taken in sibling order (the shuffled order), with
    /// a colour of the category: in list order when SequentialColors is set, otherwise picked at
    /// random without repeats until all were used.
    /// </summary>
    public UniTask AssignColors()
    {
        ColorProvider provider = colorProviderInject != null ? colorProviderInject : colorProvider;
        List<ColorEntryRGBA> categoryColors = provider != null ? provider.GetColorsByCategory(colorCategory) : new List<ColorEntryRGBA>();
        if (categoryColors.Count == 0)
        {
            Debug.LogWarning($"[{nameof(ColorAssigner)}] No colors found for category '{colorCategory}'.");
            return UniTask.CompletedTask;
        }

        List<GameObject> answers = answerGameObjects
            .Where(answer => answer != null)
            .OrderBy(answer => answer.transform.GetSiblingIndex())
            .ToList();

        usedColorEntries.Clear();
        for (int i = 0; i < answers.Count; i++)
        {
            ColorEntryRGBA colorEntry;
            if (SequentialColors)
            {
                colorEntry = categoryColors[i % categoryColors.Count];
            }
            else
            {
                if (usedColorEntries.Count >= categoryColors.Count)
                {
                    usedColorEntries.Clear();
                }

                List<ColorEntryRGBA> unusedColors = categoryColors.FindAll(entry => !usedColorEntries.Contains(entry));
                colorEntry = unusedColors[Random.Range(0, unusedColors.Count)];
            }

            usedColorEntries.Add(colorEntry);

            Image image = answers[i].GetComponentInChildren<Image>();
            if (image != null)
            {
                image.color = colorEntry.GetColor();
            }
        }

        return UniTask.CompletedTask;
    }
}
