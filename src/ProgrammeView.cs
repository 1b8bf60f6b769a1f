/*
 * Lays out the programme buttons and a download confirmation panel. CreateButtons creates one
 * button per programme under layout, sets its update badge and records it in ProgrammeButtons.
 * Other code reaches those buttons, and the download back and start buttons, through the public
 * members. UpdateDownloadSize feeds a size into the localized confirmation text, and
 * ShowDownloadConfirmPanel toggles the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MelvoRio.CantWaitToLearn.Programme.Model;
using Zenject;

public class ProgrammeView : MonoBehaviour
{
    [SerializeField]
    public Button BackButton;
    [SerializeField]
    public Transform layout;
    [SerializeField]
    public ProgrammeButtonView ProgrammeButtonPrefab;
    public List<ProgrammeButtonView> ProgrammeButtons { get; } = new List<ProgrammeButtonView>();

    [Header("Update & Download")]

    [SerializeField]
    private GameObject downloadConfirmPanel;
    [SerializeField]
    private Button downloadBackButton;
    [SerializeField]
    private Button downloadStartButton;

    [SerializeField]
    private Polyglot.LocalizedTextMeshProUGUI downloadConfirmText;

    [Inject]
    ProgrammeLibrary programmeLibrary;

    public Button DownloadBackButton { get => downloadBackButton; }
    public Button DownloadStartButton { get => downloadStartButton; }

    // Start is called before the first frame update
    void Start()
    {
        // The back button is switched on only in the scene named "Programme"; in other scenes it
        // keeps whatever state the scene gave it.
        if (SceneManager.GetActiveScene().name == "Programme")//programme scene
        {
            BackButton.gameObject.SetActive(true);
        }
    }
    public void CreateButtons(List<Programme> programmes, List<bool> programmeHasUpdate)
    {
        // programmeHasUpdate is indexed in step with programmes, so it needs at least as many
        // entries. Buttons are appended, so a second call adds to those already in
        // ProgrammeButtons.
        for (int i = 0; i < programmes.Count; i++)
        {
            var button = Instantiate(ProgrammeButtonPrefab, layout);
            button.gameObject.SetActive(true);
            button.Programme = programmes[i];
            button.ShowUpdate(programmeHasUpdate[i]);
            ProgrammeButtons.Add(button);
        }
        // Rebuilds the layout at once so the new buttons' sizes and positions are valid within
        // this same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layout.GetComponent<RectTransform>());
    }
    
    public void UpdateDownloadSize(long size)
    {
        // The size is passed as the long's plain digits with no unit formatting.
        downloadConfirmText.SetParameters(size.ToString());
    }
    
    public void ShowDownloadConfirmPanel(bool show)
    {
        downloadConfirmPanel.SetActive(show);
    }
}
