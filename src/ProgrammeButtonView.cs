/*
 * Shows one programme as a button. Assigning Programme sets the label text and an icon chosen by
 * its Course. Clicks on the main button and the update button are forwarded to two public
 * subjects. ShowUpdate shows or hides the update button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Collections.Generic;
using MelvoRio.CantWaitToLearn.Programme.Model;


#pragma warning disable 0067, 0109

public class ProgrammeButtonView : MonoBehaviour
{
    [SerializeField] public TMP_Text labelTextField;
    [SerializeField] public Button programmeButton;
    [SerializeField] public Button updateButton;
    [SerializeField] public Image image;
    [SerializeField] public Sprite imageMath;
    [SerializeField] public Sprite imageReading;

    private Programme programme;

    /// <summary>
    /// Builds a new dictionary on every read. Keys are matched case-sensitively.
    /// </summary>
    private Dictionary<string, Sprite> imageLookup
    {
        get
        {
            return new Dictionary<string, Sprite>()
            {
                { "math", imageMath },
                { "reading", imageReading }
            };
        }
    }

    public Programme Programme
    {
        get
        {
            return programme;
        }

        set
        {
            programme = value;

            // A Course other than "math" or "reading" throws KeyNotFoundException here, after
            // programme has already been stored.
            image.sprite = imageLookup[programme.Course];
            labelTextField.text = programme.Label;
        }
    }

    /// <summary>
    /// Each click emits a constant 1 or true, so subscribers learn only that a tap happened.
    /// </summary>
    public ISubject<int> TappedButton = new Subject<int>();
    public ISubject<bool> TappedUpdateButton = new Subject<bool>();
        
    void Start()
    {
        programmeButton.OnClickAsObservable()
                      .Subscribe(x => TappedButton.OnNext(1))
                      .AddTo(this);
        updateButton.OnClickAsObservable()
                    .Subscribe(x => TappedUpdateButton.OnNext(true))
                    .AddTo(this);
    }
    
    public void ShowUpdate(bool show)
    {
        updateButton.gameObject.SetActive(show);
	}

}
