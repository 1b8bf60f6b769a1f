/*
 * Radio button text option that also carries a LearningContext, set in the inspector and exposed
 * as read-only.
 */
using UnityEngine;
using MelvoRio.CantWaitToLearn.Shared;

public class ContextInformationRadioButton : RadioButtonText
{
    [SerializeField]
    private LearningContext _learningContext;
    public LearningContext LearningContext => _learningContext;
}
