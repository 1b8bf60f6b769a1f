/*
 * Wraps a programme button that shows a name and raises OnProgrammeButtonClicked with the index
 * set by Populate when clicked. UpdateState switches whether it can be clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgrammeSelectionButton : MonoBehaviour
{
    public System.Action<int> OnProgrammeButtonClicked;

    [SerializeField]
    private Button programmeButton;
    [SerializeField]
    private GameObject buttonSelector;
    [SerializeField]
    private TextMeshProUGUI buttonText;

    /// <summary>
    /// Stays 0 until Populate sets it, so a click before that reports index 0.
    /// </summary>
    private int programmeIndex;
    public int ProgrammeIndex => programmeIndex;

    public void Populate(string name, int programmeIndex)
    {
        buttonText.text = name;
        this.programmeIndex = programmeIndex;
    }

    void Start()
    {
        programmeButton.onClick.AddListener(OnButtonClicked);
    }

    public void UpdateState(bool isInteractable)
    {
        programmeButton.interactable = isInteractable;
    }

    private void OnButtonClicked()
    {
        OnProgrammeButtonClicked?.Invoke(programmeIndex);
    }
}
