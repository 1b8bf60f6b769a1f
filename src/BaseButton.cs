using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Selectable Button is an abstract class, it basically just overrides the unity UIBehaviour, and *runs* code on your selectable button when it wakes.
/// it also adds a virtual function SetSelected, which can be overriden by the classes that inherit from this, so that you can customise what happens when its selected.
/// </summary>
public abstract class SelectableButton : UIBehaviour
{
    protected bool isSelected;

    /// <summary>
    /// Awake applies the starting isSelected value, so subclasses show their selected or general
    /// look as soon as they wake.
    /// </summary>
    protected override void Awake()
    {
        SetSelected(isSelected);
    }

    /// <summary>
    /// Overrides should call this base version so isSelected keeps matching what is shown.
    /// </summary>
    public virtual void SetSelected(bool selected)
    {
        isSelected = selected;
    }
}

/// <summary>
/// SelectableButtonWithText inherits from Selectable Button so has access to its SetSelected Function.
/// We didnt make this class abstract as its pretty specific, but you could if you wanted to.
/// We also overrided SetSelected, however it will still use the SelectableButton init, which runs SetSelected
/// </summary>
public class SelectableButtonWithText : SelectableButton
{
    [SerializeField]
    Sprite generalSprite;
    [SerializeField]
    Sprite selectedSprite;

    [SerializeField]
    Image backgroundImage;

    [SerializeField]
    protected List<TMPro.TextMeshProUGUI> texts;

    [SerializeField]
    Color generalColor;

    /// <summary>
    /// This function is the same name as the first function called in SelectableButton, meaning it overrides it.
    /// We still have access to the stuff in Selectable button inside this function tho.
    /// </summary>
    /// <param name="selected"></param>
    public override void SetSelected(bool selected)
    {
        base.SetSelected(selected);
        //base refers to the parent classes version of this function (in this instance SelectableButton)
        //Which may mean it has access to functions we havent written ourselves.

        if (selected)
        {
            backgroundImage.sprite = selectedSprite;
            texts.ForEach(t => {
                t.color = Color.white;
            });
        }
        else
        {
            backgroundImage.sprite = generalSprite;
            texts.ForEach(t =>
            {
                t.color = generalColor;
            });
        }
    }
}
