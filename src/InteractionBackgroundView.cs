/*
 * When hasPattern is set, picks one sprite from pattern for the background image using a seeded
 * System.Random, so the same seed always gives the same sprite. The seed comes from the
 * SeedProvider if one is assigned, otherwise from the parent's name.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class InteractionBackgroundView : MonoBehaviour
{
    [SerializeField]
    private bool hasPattern = false;
    [SerializeField]
    private Image patternBackground;
    [SerializeField]
    private Sprite[] pattern;
    [SerializeField]
    private SeedProvider seedProvider;

    private System.Random random;
    private int uniqueSeed;


    private void Start()
    {
        if (hasPattern)
        {
            if (seedProvider != null)
            {
                //Get seed from provider
                uniqueSeed = seedProvider.Seed;
            }
            else
            {
                //Get seed from container parent
                uniqueSeed = GenerateSeedFromParentName();
            }

            //Increase seed uniqueness
            uniqueSeed *= 31;

            // The seed has already been multiplied by 31. For example, a parent named "Box12"
            // gives 12 and then 372.
            random = new System.Random(uniqueSeed);
            AssignPattern();
        }
    }

    private int GenerateSeedFromParentName()
    {
        // access parent
        if (transform.parent != null)
        {
            // The first run of digits in the parent name is parsed as the seed. A name with no
            // digits gives its length instead, and having no parent gives 0.
            string containerParentName = transform.parent.name;

            // extract number from container parent
            Match match = new Regex(@"\d+").Match(containerParentName);

            // get closer index
            if (match.Success) { return int.Parse(match.Value); }
            else { return containerParentName.Length; }
        }

        return 0;
    }

    private void AssignPattern()
    {
        // Next returns an index from 0 to Length − 1, so every sprite in the array can be chosen.
        int patternSelection = random.Next(pattern.Length);
        patternBackground.sprite = pattern[patternSelection];
    }
}
