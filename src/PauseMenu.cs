/*
 * Pause menu that freezes game time while shown, sends pause and resume sound events, and offers
 * Resume and Main menu buttons.
 */
using UnityEngine;

public class PauseMenu : MenuBase
{
    public string mainMenuLevel;

    public override void Hide()
    {
        base.Hide();

        Wwise.Event(AK.EVENTS.RESUME, null);
        Time.timeScale = 1f;
    }

    public override void Show()
    {
        base.Show();

        // Time scale is restored both in Hide and in OnDestroy, so leaving through the main menu
        // button doesn't leave time frozen.
        Time.timeScale = 0f;
        Wwise.Event(AK.EVENTS.PAUSE, null);

        // Buttons are added on every Show because Hide clears them.
        buttons.Add(new Button()
        {
            text = "Resume",
            action = Hide,
        });
        buttons.Add(new Button()
        {
            text = "Main menu",
            action = () =>
            {
                MapTransition.Go(mainMenuLevel);
            },
        });
    }

    void OnDestroy()
    {
        Time.timeScale = 1f;
    }
}
