/*
 * Styles a UI button once it starts, choosing between an outline look and a filled look and then
 * showing or hiding its background. Start calls the two update methods in a fixed order: the first
 * writes sprite and full colors to the background, text and both icons, and the second rewrites
 * only the background's alpha. All the styling reads serialized fields set in the Inspector, and
 * every component reference used there must be assigned or Start throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// With this attribute Start also runs in the editor outside play mode, so the styling writes
/// change the scene's components there too.
/// </summary>
[ExecuteInEditMode]
public class ButtonViewConfigurator : MonoBehaviour
{
    public enum IconType
    {
        ArrowBackIcon,
        ArrowIcon,
        CheckIcon,
        CloseIcon,
        DownloadIcon,
        DropdownIcon,
        HelpIcon,
        UserIcon,
        ReloadIcon,
        ExitIcon,
        AddIcon
    }

    public enum Size
    {
        L, M, S
    }

    public enum State
    {
        Active, Inactive
    }

    [Header("Settings")]
    [SerializeField] private Size buttonSize;
    [SerializeField] private State buttonState;
    [SerializeField] private bool outline;
    [SerializeField] private bool iconOnly;
    [SerializeField] private bool showLeftIcon;
    [SerializeField] private bool showRightIcon;

    [SerializeField]
    private IconType selectedLeftIcon;
    [SerializeField]
    private IconType selectedRightIcon;
    [SerializeField] private bool showText;
    [SerializeField] private bool showButtonBackground = true;

    [Header("Components")]
    [SerializeField] private Button button;
    [SerializeField] private Sprite outlineSprite;
    [SerializeField] private Sprite backgroundSprite;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Image leftIcon;
    [SerializeField] private Image rightIcon;
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;



    [Header("Background Sprites")]
    [SerializeField] private Sprite backgroundIconOnly;
    [SerializeField] private Sprite backgroundIconOnlyOutline;

    [Header("Icon Sprites")]
    [SerializeField] private List<Sprite> iconSprites;

    [SerializeField] private Color confirmColor;
    [SerializeField] private Color generalColor;

    /// <summary>
    /// The order matters: UpdateIconColors sets whole colors including alpha, and
    /// UpdateButtonBackground then overrides only the alpha. If the order were reversed, a hidden
    /// background would be made visible again.
    /// </summary>
    private void Start()
    {
        UpdateIconColors();
        UpdateButtonBackground();
    }

    /// <summary>
    /// The outline style tints the background, text and icons with generalColor, while the filled
    /// style puts confirmColor on the background and white on the foreground. iconOnly picks the
    /// icon-only variant of the sprite in both styles, and the early return keeps the two styles
    /// apart.
    /// </summary>
    private void UpdateIconColors()
    {
        if (outline)
        {
            backgroundImage.sprite = iconOnly ? backgroundIconOnlyOutline : outlineSprite;
            backgroundImage.color = generalColor;
            buttonText.color = generalColor;
            leftIcon.color = generalColor;
            rightIcon.color = generalColor;
            return;
        }

        backgroundImage.sprite = iconOnly ? backgroundIconOnly : backgroundSprite;
        backgroundImage.color = confirmColor;
        buttonText.color = Color.white;
        leftIcon.color = Color.white;
        rightIcon.color = Color.white;
    }

    /// <summary>
    /// Keeps the red, green and blue of the current background color and sets alpha to 0 or 1. For
    /// example, a confirmColor of (0.2, 0.6, 0.3, 1) becomes (0.2, 0.6, 0.3, 0) when the background
    /// is hidden.
    /// </summary>
    private void UpdateButtonBackground()
    {
        if (!showButtonBackground)
        {
            backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, 0);
            return;
        }

        // Alpha is forced to 1 here, so any lower alpha in confirmColor or generalColor is dropped
        // for the background.
        backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b, 1);
    }
}
