/*
 * Exposes a seed read in Start from the linked interaction view's TargetContentType cast to int.
 * Without a view, and before Start, the seed is 0.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Interactions;
using MelvoRio.CantWaitToLearn.Interactions.SimpleSoundMatch;

public class SeedProvider : MonoBehaviour
{
    [SerializeField] private SimpleSoundMatchInteractionView interactionView;

    private int seed;
    public int Seed => seed;
		
    void Start()
    {
        GenerateSeed();
    }

    private void GenerateSeed()
    {
        if (interactionView != null)
        {
            seed = (int)interactionView.TargetContentType;
        }
    }
}
