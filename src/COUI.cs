/*
 * Drives the two commander portraits: the blue one is used when isPlayer is true, and the red one
 * otherwise. The methods show and hide the portraits, dim their images, pulse a portrait when it
 * gets charge, flip it when its power is ready, and flip it back with a sound when the power is
 * activated. The charge and ready animations run only when DebugPanel.CO_POWER_ENABLED is set, and
 * sounds play only when OptionsPanel.EnableSFX is set. The ready and activate steps find children
 * by name, so each portrait needs a COPortraitBorder/COPortrait/COPowerButton hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;

public class COUI : MonoBehaviour
{
    public RectTransform BlueCO;
    public RectTransform RedCO;

    public SFXGroup chargeSFX;
    public SFXGroup activateSFX;
    public SFXGroup failedActivateSFX;

    public void ShowPortraits()
    {
        BlueCO.gameObject.SetActive(true);
        RedCO.gameObject.SetActive(true);
    }

    public void HidePortraits()
    {
        BlueCO.gameObject.SetActive(false);
        RedCO.gameObject.SetActive(false);
    }

    public void ResetCharge()
    {
        // GetComponentsInChildren includes the root's own Image and, by default, skips inactive
        // children. Each Image keeps its RGB and gets alpha 0.75.
        Image[] images = BlueCO.gameObject.GetComponentsInChildren<Image>();
        foreach (Image image in images)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0.75f);
        }

        images = RedCO.gameObject.GetComponentsInChildren<Image>();
        foreach (Image image in images)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, 0.75f);
        }
    }

    /// <summary>
    /// The pulse does not depend on amount: the side's portrait scales to 1.2 and then back to 1.0.
    /// </summary>
    public void RecieveCharge(bool isPlayer, int amount)
    {
        RectTransform portraitBorder = null;
        if (isPlayer)
            portraitBorder = BlueCO;
        else
            portraitBorder = RedCO;

        if (DebugPanel.CO_POWER_ENABLED)
        {
            DDTween.TweenScale(portraitBorder, DDTween.EaseType.EaseIn, 0.2f, 1.2f, true, 0.0f);
            DDTween.TweenScale(portraitBorder, DDTween.EaseType.EaseOut, 0.2f, 1.0f, true, 0.2f);
        }
    }

    public void ReadyToActivate(bool isPlayer)
    {
        if (DebugPanel.CO_POWER_ENABLED)
        {
            RectTransform portraitBorder = null;
            if (isPlayer)
                portraitBorder = BlueCO;
            else
                portraitBorder = RedCO;

            // Existing tweens on the border are cleared before the ready animation starts, so it
            // is not layered on top of a charge pulse.
            DDTween.DestroyTweens(portraitBorder);
            DDTween.TweenScale(portraitBorder, DDTween.EaseType.EaseOut, 0.2f, 1.2f, true, 0.0f);
            DDTween.TweenScale(portraitBorder, DDTween.EaseType.EaseIn, 0.2f, 1.4f, true, 0.2f, true);


            // Transform.Find returns null for a missing name, so if a child is renamed, this chain
            // throws a NullReferenceException.
            Image portrait = portraitBorder.transform.Find("COPortraitBorder").Find("COPortrait").GetComponent<Image>();
            Image powerButton = portrait.transform.Find("COPowerButton").GetComponent<Image>();

            // Turns the portrait about Y in two steps, first to 90 degrees (edge-on) and then to
            // 180. ActivatePower later turns it back to 0.
            DDTween.TweenRotation(portrait.rectTransform, DDTween.EaseType.Linear, 0.25f, Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f)), true, 0.0f);
            DDTween.TweenRotation(portrait.rectTransform, DDTween.EaseType.Linear, 0.25f, Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f)), true, 0.25f);

            // The tween's target is the power button's current colour.
            DDTween.TweenColor(powerButton, DDTween.EaseType.Linear, 0.1f, powerButton.color, true, 0.25f);
        }
    }

    public void FailedActivate(bool isPlayer)
    {
        // The effect is placed at (-1,-1) for the player and at (1,1) for the opponent.
        if (OptionsPanel.EnableSFX)
            DDAudio.PlayEffect(failedActivateSFX, isPlayer ? -Vector2.one : Vector2.one, 1.0f, 1.0f, 0.0f, false);
    }

    public void ActivatePower(bool isPlayer)
    {
        if(OptionsPanel.EnableSFX)
            DDAudio.PlayEffect(activateSFX, isPlayer ? -Vector2.one : Vector2.one, 1.0f, 1.0f, 0.0f, false);

        RectTransform portraitBorder = null;
        if (isPlayer)
            portraitBorder = BlueCO;
        else
            portraitBorder = RedCO;

        // This method does not check CO_POWER_ENABLED. It clears the border's tweens and settles
        // the scale back to 1.0 from wherever a ready or charge animation left it.
        DDTween.DestroyTweens(portraitBorder);
        DDTween.TweenScale(portraitBorder, DDTween.EaseType.EaseOut, 0.4f, 1.0f, true, 0.0f);

        
        Image portrait = portraitBorder.transform.Find("COPortraitBorder").Find("COPortrait").GetComponent<Image>();
        Image powerButton = portrait.transform.Find("COPowerButton").GetComponent<Image>();

        // Rotates through 90 degrees back to 0, which undoes the 180-degree flip made by
        // ReadyToActivate.
        DDTween.TweenRotation(portrait.rectTransform, DDTween.EaseType.EaseInOut, 0.5f, Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f)), true, 0.0f);
        DDTween.TweenRotation(portrait.rectTransform, DDTween.EaseType.EaseInOut, 0.5f, Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f)), true, 0.25f);

		DDTween.TweenColor(powerButton, DDTween.EaseType.Linear, 0.25f, powerButton.color, false, 0.0f);
    }
}
