/*
 * Fills one cutscene page's hero image, name, speech and action text from page data, fetching the
 * sprite and optional voice clip through the injected provider. It then hands off to overridable
 * in and out animations. State becomes Animating on show or hide and returns to Hidden only in
 * Reset. Awake caches the hero's authored scale before Reset shrinks it to zero, so derived views
 * can animate back to that scale.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zenject;

using MelvoRio.CantWaitToLearn.Audio;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Controller;
using MelvoRio.CantWaitToLearn.NarrativeCutscene.Model;

namespace MelvoRio.CantWaitToLearn.NarrativeCutscene.View
{
  public class BaseCutscenePageView : MonoBehaviour
  {
    [SerializeField] protected Image hero;
    [SerializeField] protected Transform speechBubble;
    [SerializeField] protected TMP_Text heroNameText;
    [SerializeField] protected TMP_Text speechText;
    [SerializeField] protected TMP_Text actionText;

    [Inject] protected NarrativeCutsceneConfigProvider cutsceneProvider;
    [Inject] protected AudioController audioController;

    protected CanvasGroup canvasGroup;

    public PageState State { get; set; }

    protected bool isLastPage;
    protected bool hasCharacterChanged;

    protected Vector3 defaultHeroScale;

    protected AudioClip characterSpeechAudioClip;

    private string previousCharacter;

    private void Awake()
    {
      canvasGroup = GetComponent<CanvasGroup>();
      defaultHeroScale = hero.transform.localScale;
      Reset();
    }

    public void ShowWithData(NarrativePageData pageData, bool isLastPage)
    {
      this.isLastPage = isLastPage;

      hero.sprite = cutsceneProvider.GetCharacterSprite(pageData.CharacterId, pageData.CharacterPose);
      heroNameText.text = pageData.CharacterName;
      speechText.text = String.Format(pageData.SpeechText, "MOCKEDUP CHANGEME");
      actionText.text = pageData.ActionText;

      // A whitespace-only audio id trims to empty and clears the clip, so a page without audio
      // never keeps the previous page's clip.
      string trimmedAudio = pageData.CharacterAudio?.Trim();

      if (!string.IsNullOrEmpty(trimmedAudio))
      {
        characterSpeechAudioClip = cutsceneProvider.GetCharacterAudioClip(pageData.CharacterId, trimmedAudio);
      }
      else
      {
        characterSpeechAudioClip = null;
      }

      // After Reset, previousCharacter is empty, so the first page shown with a non-empty id
      // counts as a character change.
      hasCharacterChanged = previousCharacter != pageData.CharacterId;
      previousCharacter = pageData.CharacterId;

      State = PageState.Animating;

      AnimateElementsIn();
    }

    public void Hide(Action onComplete = null)
    {
      State = PageState.Animating;

      AnimateElementsOut(onComplete);
    }

    public void Reset()
    {
      State = PageState.Hidden;

      heroNameText.text = "";
      speechText.text = "";
      actionText.text = "";
      speechBubble.localScale = Vector3.zero;
      hero.transform.localScale = Vector3.zero;
      canvasGroup.alpha = 0f;
      previousCharacter = string.Empty;
      hasCharacterChanged = true;
      isLastPage = false;
    }

    protected virtual void AnimateElementsIn()
    {
      audioController.PlayOneShot(AudioIds.CutscenePopIn, 1f);
    }

    protected virtual void AnimateElementsOut(Action onComplete = null)
    {
    }

    /// <summary>
    /// Plays the clip chosen in ShowWithData and does nothing when that page had no audio or the
    /// lookup returned null.
    /// </summary>
    protected void TryPlayPageAudio()
    {
      if (characterSpeechAudioClip == null)
      {
        return;
      }

      audioController.PlayOneShot(characterSpeechAudioClip);
    }
  }
}
