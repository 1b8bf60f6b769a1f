/*
 * Lays out the caregiver menu from tab buttons and panels found under two parent transforms. Each
 * tab's click is re-emitted on TabButtonPushed. The controller listens to that stream and answers
 * by calling ShowPanel. ShowPanel highlights the tab, activates only the matching panel, and folds
 * the menu narrow or wide according to that panel's FoldOut setting. The home button hands control
 * to the controller to leave the menu.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

namespace MelvoRio.CantWaitToLearn.Caregiver
{
    public class CaregiverMenuView : MonoBehaviour
    {
        /// <summary>
        /// The controller is in turn injected with this view, so the two hold references to each
        /// other.
        /// </summary>
        [Inject] CaregiverMenuController caregiverController;

        /// <summary>
        /// Exposed as a subject, so any holder can both subscribe to it and push panel names into
        /// it.
        /// </summary>
        public ISubject<PanelName> TabButtonPushed = new Subject<PanelName>();

        [SerializeField] protected Button homeButton;
        [SerializeField] protected RectTransform menuPanel;
        [SerializeField] protected float normalWidth = 680;
        [SerializeField] protected float minimizedWidth = 180;
        [SerializeField] protected Transform tabParent;
        [SerializeField] protected Transform panelParent;
        [SerializeField] protected PanelName defaultPanel;

        /// <summary>
        /// The running width tween. It is killed before each new one, so a fold and an unfold
        /// started close together do not fight over the width.
        /// </summary>
        Tweener foldTween;

        private List<MenuTabView> tabButtons;
        public List<MenuTabView> TabButtons
        {
            get
            {
                // Filled once, on first access, and includes inactive children, so tabs hidden by
                // EnablePanel are still found. Tabs added after that first access are never picked
                // up.
                if (tabButtons == null)
                {
                    tabButtons = tabParent.GetComponentsInChildren<MenuTabView>(true).ToList();
                }

                return tabButtons;
            }
        }

        private List<MenuPanel> menuPanels;
        public List<MenuPanel> MenuPanels
        {
            get
            {
                if (menuPanels == null)
                {
                    // Inactive children are included because every panel except the shown one is
                    // deactivated by ShowPanel.
                    menuPanels = panelParent.GetComponentsInChildren<MenuPanel>(true).ToList();
                }

                return menuPanels;
            }
        }

        void Start()
        {
            homeButton.onClick.AddListener(OnHomeButtonClicked);

            foreach (MenuTabView tabButton in TabButtons)
            {
                tabButton.TabButtonPushed
                    .TakeUntilDestroy(tabButton)              
                    .Subscribe(tabName => HandleTabButtonPushed(tabName));         
            }          
        }

        public void EnablePanel(PanelName panelName, bool enable)
        {
            // Find returns null when no tab has that type, and the call then does nothing. Only
            // the tab button is toggled here, not its panel.
            var tabButton = TabButtons.Find(t => t.TabType == panelName);
            if (tabButton != null)
            {
                tabButton.gameObject.SetActive(enable);
            }
        }

        public void HighlightTab(PanelName tabName)
        {
            foreach (var tabButton in TabButtons)
            {
                if (tabButton.TabType == tabName)
                {
                    tabButton.ShowHighlightedColor();
                }
                else
                {
                    tabButton.ShowNormalColor();
                }
            }
        }

        public void Minimize()
        {
            var newSize = menuPanel.sizeDelta;
            newSize.x = minimizedWidth;
            foldTween.Kill();
            // Animates only the width over half a second and keeps the current height.
            foldTween = menuPanel.DOSizeDelta(newSize, 0.5f);
            
            foreach (MenuTabView tabButton in TabButtons)
            {
                tabButton.Minimize();
            }
        }          

        public void Maximize()
        {
            var newSize = menuPanel.sizeDelta;
            newSize.x = normalWidth;
            foldTween.Kill();
            foldTween = menuPanel.DOSizeDelta(newSize, 0.5f);
            
            foreach (MenuTabView tabButton in TabButtons)
            {
                tabButton.Maximize();
            }
        }

        public void ShowDefaultPanel()
        {
            ShowPanel(defaultPanel);
        }

        public void ShowPanel(PanelName panelType)
        {
            HighlightTab(panelType);
            
            foreach (var menuPanel in MenuPanels)
            {
                // Every other panel is deactivated. If no panel has this type, all panels end up
                // hidden and the menu width is left as it was.
                menuPanel.gameObject.SetActive(menuPanel.PanelType == panelType);
                
                if (menuPanel.PanelType == panelType)
                {
                    // FoldOut true shrinks the menu and its tabs to their minimized widths, and
                    // false restores their normal widths.
                    if (menuPanel.FoldOut)
                    {
                        Minimize();
                    }
                    else
                    {
                        Maximize();
                    }
                }
            }
        }

        void HandleTabButtonPushed(PanelName tabName)
        {
            TabButtonPushed.OnNext(tabName);
        }
        
        void OnHomeButtonClicked()
        {
            caregiverController.LeaveCaregiverPanel();
        }
    }
}
