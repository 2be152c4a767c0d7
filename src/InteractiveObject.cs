/*
 * Sits on each object tagged InteractObject. Start reads what the object holds from the posters file
 * (ConnectionManager.postersURL), keyed by the object's name: its images, sounds, videos and links.
 * Enable(true) opens its window and loads the images, previews and sounds, Enable(false) closes it
 * and frees them. The window shows one image at a time, chosen by its preview, plays one sound at a
 * time, starts the videos full screen and opens the links in a popup; Fermer dezooms. The static
 * window rectangle of the open object tells the cameras where its window is.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

[RequireComponent(typeof(AudioSource))]
public class InteractiveObject : MonoBehaviour
{
    /// <summary>
    /// Kept in GUI coordinates (origin at the top left) and shared by all instances; it means
    /// something only while opened is set, and each Enable(true) sets it again.
    /// </summary>
    private static Rect windowRect;
    /// <summary>
    /// The one instance whose window is open; Enable(false) on any instance clears it, whichever
    /// one is open.
    /// </summary>
    private static InteractiveObject opened;

    private string title = string.Empty;
    private List<InteractiveObjectImage> images = new List<InteractiveObjectImage>();
    private List<InteractiveObjectSound> sounds = new List<InteractiveObjectSound>();
    private List<InteractiveObjectVideo> videos = new List<InteractiveObjectVideo>();
    private List<InteractiveObjectLink> links = new List<InteractiveObjectLink>();
    private int currentImage;
    private int currentSound;
    private PlayerState state = PlayerState.STOP;
    private AudioSource player;
    /// <summary>
    /// OnGUI reads this array as stateNames[(int)state], so its four entries must stay in the order
    /// of the PlayerState values.
    /// </summary>
    private string[] stateNames = new string[4] { "Chargement", "Arrêt", "Pause", "Lecture" };

    /// <summary>
    /// pos is a screen position (origin bottom left), as the touches give it.
    /// </summary>
    public static bool IsPositionInsideTheWindow(Vector2 pos)
    {
        // Touch y counts up from the bottom, and windowRect's y counts down from the top, so y is
        // flipped; with a screen 768 high, a touch at y 100 is tested at 668.
        return opened != null && windowRect.Contains(new Vector2(pos.x, Screen.height - pos.y));
    }

    private void Awake()
    {
        player = GetComponent<AudioSource>();
    }

    private void Start()
    {
        BundleManager.Instance.Download(ConnectionManager.postersURL, ReadPosters);
        // Turning the component off keeps Update and OnGUI from running until Enable(true);
        // ReadPosters also reads enabled to learn whether the window opened during the download.
        enabled = false;
    }

    private void ReadPosters(WWW www)
    {
        // On error the lists stay empty and the title stays empty, so the window shows only its
        // box and the close button.
        if (www.error != null)
        {
            Debug.Log("Problem with posters " + www.error);
            return;
        }

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(www.text);
        foreach (XmlElement poster in doc.GetElementsByTagName("poster"))
        {
            // Only posters whose name equals the GameObject's name are read; if several match,
            // their elements are added to the same lists and the last one's title wins.
            if (poster.GetAttribute("name") != name)
                continue;

            title = poster.GetAttribute("title");
            foreach (XmlElement e in poster.SelectNodes("*"))
            {
                string t = e.GetAttribute("title"), u = e.GetAttribute("url"), m = e.GetAttribute("preview");
                switch (e.Name)
                {
                    // Numbers count from 1 in file order within each kind; the image number is
                    // shown as "n/total".
                    case "image": images.Add(new InteractiveObjectImage(t, u, m, images.Count + 1)); break;
                    case "sound": sounds.Add(new InteractiveObjectSound(t, u, sounds.Count + 1)); break;
                    case "video": videos.Add(new InteractiveObjectVideo(t, u, m, videos.Count + 1)); break;
                    case "link": links.Add(new InteractiveObjectLink(t, u, links.Count + 1)); break;
                }
            }
        }

        // The window may have opened before the file came.
        if (enabled)
            Load();
    }

    public void Enable(bool enable)
    {
        enabled = enable;
        opened = enable ? this : null;
        InteractiveMenuManager.Instance.EnableRollOver = !enable;
        // The sound is stopped whether the window opens or closes, so no sound carries over into a
        // new opening.
        player.Stop();
        state = PlayerState.STOP;

        if (enable)
        {
            // A 520x400 window centred on the screen; on 1024x768 it starts at (252, 184).
            windowRect = new Rect((Screen.width - 520) * 0.5f, (Screen.height - 400) * 0.5f, 520, 400);
            Load();
        }
        else
        {
            // The clip is dropped from the source before the sounds free their data.
            player.clip = null;
            foreach (InteractiveObjectImage image in images)
                image.Dispose();
            foreach (InteractiveObjectVideo video in videos)
                video.Dispose();
            foreach (InteractiveObjectSound sound in sounds)
                sound.Dispose();
        }
    }

    private void Load()
    {
        // Only the first image is loaded in full; the others show just their previews until they
        // are chosen.
        currentImage = 0;
        currentSound = 0;
        foreach (InteractiveObjectImage image in images)
            image.LoadPreview();
        if (images.Count > 0)
            images[0].LoadImage();
        foreach (InteractiveObjectVideo video in videos)
            video.LoadPreview();
        foreach (InteractiveObjectSound sound in sounds)
            sound.Load();
    }

    private void Update()
    {
        // The Play button sets LOADING; the sound is checked each frame until it has arrived, and
        // then it is played.
        if (state == PlayerState.LOADING && sounds[currentSound].Sound != null)
        {
            player.clip = sounds[currentSound].Sound;
            player.Play();
            state = PlayerState.PLAYING;
        }
        else if (state == PlayerState.PLAYING && !player.isPlaying)
        {
            // This happens when the clip ends on its own; a paused source is not playing either,
            // but PAUSED is not checked here.
            state = PlayerState.STOP;
        }
    }

    private void OnGUI()
    {
        GUI.skin = InteractiveMenuManager.Instance.skin;
        float x = windowRect.x + 10, y = windowRect.y + 30;
        GUI.Box(windowRect, title);

        if (images.Count > 0)
        {
            InteractiveObjectImage image = images[currentImage];
            if (image.Image != null)
                GUI.DrawTexture(new Rect(x, y, 300, 225), image.Image);
            else
                GUI.Label(new Rect(x, y, 300, 20), "Chargement...");
            GUI.Label(new Rect(x, y + 230, 300, 20), image.Title + " (" + image.Number + "/" + images.Count + ")");

            for (int i = 0; i < images.Count; ++i)
            {
                // Clicking the preview of the shown image does nothing; otherwise the shown image
                // is freed before the chosen one loads, so at most one full image is held.
                if (GUI.Button(new Rect(x + i * 75, y + 255, 70, 50), new GUIContent(images[i].Title) { image = images[i].Preview }, "button") && i != currentImage)
                {
                    image.FreeImage();
                    currentImage = i;
                    images[i].LoadImage();
                }
            }
        }

        // The second column stacks the sounds, then the videos, then the links, with y moving down
        // 72, 55 and 27 pixels for each.
        x += 310;
        for (int i = 0; i < sounds.Count; ++i)
        {
            GUI.Label(new Rect(x, y, 190, 20), sounds[i].Title + (i == currentSound ? " : " + stateNames[(int)state] : string.Empty));
            if (GUI.Button(new Rect(x, y + 22, 45, 45), new GUIContent(string.Empty, TooltipType.PLAYER_PLAY), "PlayerPlay"))
            {
                // Switching to another sound stops the one playing first; Update then starts the
                // new one once it has loaded.
                if (i != currentSound)
                    player.Stop();
                currentSound = i;
                state = PlayerState.LOADING;
            }
            // Pause acts only on the current sound, and only while it is playing.
            if (GUI.Button(new Rect(x + 50, y + 22, 45, 45), new GUIContent(string.Empty, TooltipType.PLAYER_PAUSE), "PlayerPause") && i == currentSound && state == PlayerState.PLAYING)
            {
                player.Pause();
                state = PlayerState.PAUSED;
            }
            if (GUI.Button(new Rect(x + 100, y + 22, 45, 45), new GUIContent(string.Empty, TooltipType.PLAYER_STOP), "PlayerStop") && i == currentSound)
            {
                player.Stop();
                state = PlayerState.STOP;
            }
            y += 72;
        }

        foreach (InteractiveObjectVideo video in videos)
        {
            // A click before the video is ready is ignored.
            if (GUI.Button(new Rect(x, y, 190, 50), new GUIContent(video.Title) { image = video.Preview }, "button") && video.IsReady())
                video.Play();
            y += 55;
        }

        foreach (InteractiveObjectLink link in links)
        {
            if (GUI.Button(new Rect(x, y, 190, 22), link.Title, "button"))
                JavascriptHandler.OpenPopup(link.Url, link.Title);
            y += 27;
        }

        GUIStyle close = GUI.skin.GetStyle("InteractionButton");
        // The close button sits in the bottom-right corner of the window, sized by the style's
        // fixed width and height.
        if (GUI.Button(new Rect(windowRect.xMax - 10 - close.fixedWidth, windowRect.yMax - 10 - close.fixedHeight, close.fixedWidth, close.fixedHeight), "Fermer", close))
            InteractiveMenuManager.Instance.DisableInteractiveObjectWithDezoom();
    }
}
