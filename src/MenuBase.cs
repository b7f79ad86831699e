/*
 * Base for menus drawn with immediate-mode GUI over the right half of the screen. Show marks the
 * menu visible and collects the active quest labels; subclasses add their Buttons after calling
 * it, and Hide clears both lists. While visible, Update tests the first unclaimed new input
 * against each button's rectangle and runs the first match, and OnGUI draws the title, buttons,
 * level progress and labels. Update and OnGUI share buttonRect, so hit areas line up with the
 * drawn button text.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuBase : MonoBehaviour
{
    protected class Button
    {
        public static readonly float padding = 8 * Init.retinaMultiplier;

        public string text;
        public System.Action action;
    }

    public TextureProxy fade;
    public bool showOnStart;

    protected bool visible;
    protected List<QuestLabel> labels = new List<QuestLabel>();
    protected InputProxy input = new InputProxy();

    public GUISkin skin;
    public string title;

    protected List<Button> buttons = new List<Button>();

    void Start()
    {
        if (showOnStart)
        {
            Show();
        }
    }

    public virtual void Hide()
    {
        labels.Clear();
        buttons.Clear();

        visible = false;
    }

    public virtual void Show()
    {
        visible = true;
        labels.AddRange(Quests.GetActiveLabels());
    }

    /// <summary>
    /// Button rows are 300 wide and 28 tall scaled by retinaMultiplier, right edge at 90% of the
    /// screen width, 50 apart starting 100 below the title. On a 1000 by 800 screen with multiplier
    /// 1, index 2 gives x 600 and y 80 + 200 = 280.
    /// </summary>
    Rect buttonRect(int index)
    {
        return new Rect(Screen.width * 0.9f - 300 * Init.retinaMultiplier, Screen.height * 0.1f + (100 + index * 50) * Init.retinaMultiplier, 300 * Init.retinaMultiplier, 28 * Init.retinaMultiplier);
    }

    protected virtual void Update()
    {
        if (visible)
        {
            // Only the first unclaimed new input is considered each frame.
            var location = GlobalInputProxy.UnclaimedNew.FirstOrDefault();
            if (location != null)
            {
                int index = 0;
                foreach (var button in buttons)
                {
                    if (InputProxy.RectCheck(location, buttonRect(index)))
                    {
                        input.Claim(location);
                        Wwise.Event(AK.EVENTS.PLAY_UI_CLICK, gameObject);
                        button.action();

                        // Stopping after the first match matters because an action such as Hide
                        // clears the buttons list, which would break the enumeration if it
                        // continued.
                        break;
                    }
                    index++;
                }
            }

            foreach (var label in labels)
            {
                label.Update(Time.deltaTime);
            }
        }
    }

    protected virtual void OnGUI()
    {
        if (visible)
        {
            GUI.skin = skin;

            // The fade texture is stretched over the right half, behind the menu text.
            GUI.DrawTexture(new Rect(Screen.width * 0.5f, 0, Screen.width * 0.5f, Screen.height), fade.proxy, ScaleMode.StretchToFill, true);

            var titleColor = new Color(1, 1, 1, 0.5f);
            var buttonColor = Color.white;

            // The skin's shared Label style is changed in place, so alignment, size and colour are
            // set again before each group is drawn.
            var style = GUI.skin.GetStyle("Label");
            style.alignment = TextAnchor.UpperRight;
            style.fontSize = (int)(72 * Init.retinaMultiplier);
            style.normal.textColor = titleColor;
            if (!string.IsNullOrEmpty(title))
            {
                GUI.Label(new Rect(Screen.width * 0.9f - 300 * Init.retinaMultiplier, Screen.height * 0.1f, 300 * Init.retinaMultiplier, 100 * Init.retinaMultiplier), title, style);
            }

            style.fontSize = (int)(28 * Init.retinaMultiplier);
            style.normal.textColor = buttonColor;
            int yIndex = 0;
            foreach (var button in buttons)
            {
                var buttonSpace = buttonRect(yIndex);
                GUI.Label(buttonSpace, button.text, style);
                yIndex++;
            }

            style.alignment = TextAnchor.LowerCenter;
            style.normal.textColor = titleColor;
            var anchor = new Vector2(Screen.width * 0.9f - 150 * Init.retinaMultiplier, Screen.height * 0.7f);
            // The mission count shown is the level threshold minus the quests completed so far.
            GUI.Label(new Rect(anchor.x - 150 * Init.retinaMultiplier, anchor.y - 50 * Init.retinaMultiplier, 300 * Init.retinaMultiplier, 80 * Init.retinaMultiplier), string.Format("Level {0}\n{1} Missions to Next Level", Quests.Level, Quests.CurrentLevelQuestsThreshold - Quests.CurrentLevelQuestsCompleted), style);
            yIndex = 0;
            foreach (var label in labels)
            {
                label.Draw(anchor, yIndex);
                yIndex++;
            }
        }
    }
}
