/*
 * Shows the subtitle text of a phonic entry in this answer's text field.
 */
using TMPro;
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Interactions.RMG591
{
    public class RMG591Answer : MonoBehaviour
    {
        [SerializeField] TMP_Text phonemeText;

        public void InitWithData(PhonicEntry phonicEntryAnswer)
        {
            phonemeText.text = phonicEntryAnswer.Subtitles;
        }
    }
}
