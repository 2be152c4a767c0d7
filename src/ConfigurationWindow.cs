/*
 * Provides a centred settings window drawn with Unity's immediate-mode GUI, with a tab column for
 * image, sound and other settings. Enable opens the window, rebuilds the microphone list and turns
 * off world clicks in InteractiveMenuManager. Display must then be called on every GUI pass; it
 * draws the tab column and hands the selected tab to one of three drawing methods. Volume, chat
 * notification and microphone changes apply at once. Graphic quality and the FPS counter apply
 * only when Appliquer calls Close(true). Every close path goes through Close, which turns world
 * clicks back on.
 */
using UnityEngine;
using System;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class ConfigurationWindow
{
    /// <summary>
    /// Width and height are fixed by the constructor; x and y are recomputed on each Display so the
    /// window stays centred on the current screen.
    /// </summary>
    private Rect configWindow;
    /// <summary>
    /// Gates every drawing and hit-test method; set only by Enable and cleared only by Close.
    /// </summary>
    private bool show;
    private GUIStyle interactionStyle;
    private string[] microList;
    /// <summary>
    /// Index into optionTexts, cast to Option in Display, so both must keep the same order.
    /// </summary>
    private int selectedOption;
    /// <summary>
    /// Row chosen in the microphone grid. It is compared with the grid's result to detect a change
    /// and is never reset.
    /// </summary>
    private int selectedMicro;

    /// <summary>
    /// Index into choiseYesNo: 0 ("Oui") shows the FPS counter and 1 ("Non") hides it. It takes
    /// effect only through Close(true).
    /// </summary>
    private int showFPS;
    /// <summary>
    /// Same Oui/Non indexing; 0 enables chat audio notification and is applied as soon as it
    /// changes.
    /// </summary>
    private int chatSound;
    private HUDFPS scriptFPS;

    private string[] choiseYesNo = new string[2] { "Oui", "Non" };
    private string[] graphicQualityNames = new string[4] { "Petite", "Rapide", "Normale", "Supérieure" };
    private string[] optionTexts = new string[3] { "IMAGE", "AUDIO", "AUTRE" };
    private enum Option { IMAGE = 0, SOUND, OTHER };

    /// <summary>
    /// Used both as a row of graphicQualityNames and as a QualitySettings level, so the four names
    /// map to levels 0 to 3.
    /// </summary>
    private int graphicQuality = 1;

    public ConfigurationWindow(float w, float h, GUIStyle s)
    {
        configWindow = new Rect(0, 0, w, h);
        show = false;
        interactionStyle = s;
        // Restores the saved volume; with no saved key it defaults to full volume, and
        // out-of-range values are clamped to 0..1.
        AudioListener.volume = Mathf.Clamp(PlayerPrefs.GetFloat("Volume", 1),0,1);
        showFPS = 1;
        chatSound = 0;
        // Forces quality level 1 ("Rapide") at construction, before any user choice.
        QualitySettings.SetQualityLevel(graphicQuality);
    }

    public void Enable()
    {
        // Returns early so a repeated open does not jump back to the first tab.
        if (show)
            return;

        show = true;
        selectedOption = 0;

        // The counter component is found once by GameObject name and cached for Close and Reset.
        if(scriptFPS == null)
        {
            scriptFPS = GameObject.Find("HUDFPS").GetComponent<HUDFPS>();
        }

        // Rebuilt on every open so the list follows current devices and the user's authorisation
        // level.
        ComputeMicroList();
        // Stops clicks from moving the avatar while the window is open; Close sets it back to
        // true.
        InteractiveMenuManager.Instance.EnableRollOver = false;
        // Re-reads the live level so the image tab never shows an earlier choice that was not
        // applied.
        graphicQuality = QualitySettings.GetQualityLevel();
    }

    private void ComputeMicroList()
    {
        SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
        object val;

        // A null list hides the microphone section. That happens when there is no client, no "i"
        // user property, a GUEST level, or VoiceChatRecorder reports at most one device.
        if (sfs == null || !sfs.MySelf.Properties.TryGetValue("i", out val) || (AuthorizationLevel)val == AuthorizationLevel.GUEST || VoiceChatRecorder.Instance.AvailableDevices.Length <= 1)
        {
            microList = null;
        }
        else
        {
            string[] devices = Microphone.devices;
            microList = new string[devices.Length];
            for (int i = 0; i < microList.Length; ++i)
            {
                // Unnamed devices get a label built from their index; for example the third
                // unnamed device becomes "Entrée ligne 2".
                if (devices[i].Length == 0)
                {
                    microList[i] = "Entrée ligne " + i;
                    Microphone.devices[i] = microList[i];
                }
                else
                {
                    microList[i] = devices[i];
                }
            }
        }
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        return show ? configWindow.Contains(pos) : false;
    }

    public bool IsActive()
    {
        return show;
    }

    public void Display()
    {
        // Contains GUI calls, so it is only valid inside an OnGUI pass.
        if (!show)
            return;

        // Example: an 800x600 screen with a 500x300 window gives x = 150 and y = 150.
        configWindow.x = (Screen.width - configWindow.width) * 0.5f;
        configWindow.y = (Screen.height - configWindow.height) * 0.5f;

        // The tab column is 100 px wide and sits under the 23 px title bar. It starts 22 px down,
        // and the content zone starts 99 px right, so borders overlap by one pixel.
        Rect optionZone = new Rect(configWindow.x, configWindow.y + 22, 100, configWindow.height - 23);
        GUI.Box(optionZone, string.Empty);
        selectedOption = GUI.SelectionGrid(optionZone, selectedOption, optionTexts, 1, interactionStyle);

        GUI.Box(new Rect(configWindow.x, configWindow.y, configWindow.width, 23), "Configuration");

        DisplayOptions(new Rect(configWindow.x + 99, configWindow.y + 22, configWindow.width - 99, configWindow.height - 23), (Option)selectedOption);
    }

    private void DisplayOptions(Rect zone, Option option)
    {
        GUI.Box(zone, string.Empty);

        switch(option)
        {
            case Option.IMAGE: DisplayImageOptions(zone); break;
            case Option.SOUND: DisplaySoundOptions(zone); break;
            case Option.OTHER: DisplayOtherOptions(zone); break;
        }
    }

    private void DisplayImageOptions(Rect zone)
    {
        GUI.Label(new Rect(zone.x + 20, zone.y + 20, 150, 20), "Qualité graphique : ");
        graphicQuality = GUI.SelectionGrid(new Rect(zone.x + 40, zone.y + 40, 100, 120), graphicQuality, graphicQualityNames, 1, "toggle");

        // Bottom-right corner of the Fermer button, kept 20 px from the zone's edges; Appliquer
        // sits one button width plus 14 px to its left.
        float x = zone.x + zone.width - 20 - interactionStyle.fixedWidth;
        float y = zone.y + zone.height - 20 - interactionStyle.fixedHeight;

        if (GUI.Button(new Rect(x - 14 - interactionStyle.fixedWidth, y, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Appliquer", interactionStyle))
        {
            Close(true);
        }

        if (GUI.Button(new Rect(x, y, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Fermer", interactionStyle))
        {
            Close(false);
        }
    }

    private void DisplayOtherOptions(Rect zone)
    {
        GUI.Label(new Rect(zone.x + 20, zone.y + 20, 250, 20), "Nombre d'images par seconde");
        showFPS = GUI.Toolbar(new Rect(zone.x + 290, zone.y + 20, 90, 20), showFPS, choiseYesNo, "toggle");

        float x = zone.x + zone.width - 20 - interactionStyle.fixedWidth;
        float y = zone.y + zone.height - 20 - interactionStyle.fixedHeight;

        if (GUI.Button(new Rect(x - 14 - interactionStyle.fixedWidth, y, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Appliquer", interactionStyle))
        {
            Close(true);
        }

        if (GUI.Button(new Rect(x, y, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Fermer", interactionStyle))
        {
            Close(false);
        }
    }

    private void DisplaySoundOptions(Rect zone)
    {
        float y = zone.y + 20;
        int val;

        GUI.Label(new Rect(zone.x + 20, y, 120, 20), "Volume sonore : ");
        // The volume is shown as a rounded percentage; for example 0.456 gives 46.
        val = (int)(AudioListener.volume * 100 + 0.5f);
        GUI.Label(new Rect(zone.x + 120, y, 95, 20), val + "%");
        val = (int)GUI.HorizontalSlider(new Rect(zone.x + zone.width - 170, y - 2, 150, 50), val, 0, 100);
        // Writes only when the slider moved off the rounded value, so PlayerPrefs is not rewritten
        // every frame. The slider's float is truncated to an int.
        if (val != (int)(AudioListener.volume * 100 + 0.5f))
        {
            AudioListener.volume = Mathf.Clamp(val * 0.01f,0,1);
            // Anything under 1% is treated as silence.
            if (AudioListener.volume < 0.01)
            {
                AudioListener.volume = 0.0f;
            }
            PlayerPrefs.SetFloat("Volume", AudioListener.volume);
        }

        y += 40;

        GUI.Label(new Rect(zone.x + 20, y, 250, 20), "Notification sonore : ");
        int chosenSound = GUI.Toolbar(new Rect(zone.x + 290, y, 90, 20), chatSound, choiseYesNo, "toggle");
        if(chosenSound != chatSound)
        {
            chatSound = chosenSound;
            ChatManager.Instance.EnableAudioNotification(chatSound == 0);
        }

        if (microList != null)
        {
            y += 40;

            GUI.Label(new Rect(zone.x + 20, y, 80, 20), "Microphone : ");

            // The grid gets 20 px of height per device.
            int chosenMicro = GUI.SelectionGrid(new Rect(zone.x + 100, y, 100, 20 * microList.Length), selectedMicro, microList, 1, "toggle");

            if (chosenMicro != selectedMicro)
            {
                selectedMicro = chosenMicro;
                //restart micro only if it is activated
                if (ChatManager.Instance.ShowMicro && ChatManager.Instance.IsMicroActive)
                {
                    // Transmission is paused around the device switch and resumed afterwards, but
                    // only when the microphone is shown and active.
                    VoiceChatRecorder.Instance.Transmit = false;
                    ConnectionManager.Instance.SettingUpMicro(chosenMicro);
                    VoiceChatRecorder.Instance.Transmit = true;
                }
                else
                    ConnectionManager.Instance.SettingUpMicro(chosenMicro);
            }
        }

        // This tab has only Fermer, since all its settings have already been applied.
        if (GUI.Button(new Rect(zone.x + zone.width - 20 - interactionStyle.fixedWidth, zone.y + zone.height - 20 - interactionStyle.fixedHeight, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Fermer", interactionStyle))
        {
            Close(false);
        }
    }

    /// <summary>
    /// With val true, applies the quality level (only if it differs) and the FPS choice; with
    /// false, it just hides the window. Both paths re-enable world clicks.
    /// </summary>
    private void Close(bool val)
    {
        InteractiveMenuManager.Instance.EnableRollOver = true;

        if(val)
        {
            if(graphicQuality != QualitySettings.GetQualityLevel())
            {
                QualitySettings.SetQualityLevel(graphicQuality);
            }

            // showFPS 1 is "Non", so the counter component is disabled.
            if(showFPS == 1)
            {
                scriptFPS.enabled = false;
            }
            else
            {
                scriptFPS.enabled = true;
            }
        }
        show = false;
    }

    /// <summary>
    /// Restores the notification and counter defaults and hides the counter. It leaves visibility,
    /// volume and quality as they are.
    /// </summary>
    public void Reset()
    {
        showFPS = 1;
        chatSound = 0;

        if (scriptFPS != null)
        {
            scriptFPS.enabled = false;
        }
    }
}
