/*
 * Shows a string on the serialized TextMeshPro label, replacing the previous text on each SetData
 * call.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace MelvoRio.CantWaitToLearn.Gameworld
{
    public class CompetencyHelper : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI competencyText = null;

        public void SetData(string text)
        {
            competencyText.text = text;
        }
    }
}
