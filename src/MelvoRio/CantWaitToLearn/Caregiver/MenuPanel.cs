/*
 * Tags a panel with the PanelName it shows and whether opening it folds the menu narrow.
 */
using UnityEngine;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class MenuPanel : MonoBehaviour
    {
        [SerializeField] private PanelName panelType;
        [SerializeField] private bool foldOut;
        
        public PanelName PanelType => panelType;
        public bool FoldOut => foldOut;
        
    }
}
