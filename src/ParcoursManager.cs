/*
 * The self-guided tours. One persistent instance survives scene loads and starts disabled. Init
 * downloads the list of tours once (one "id;title;summary" line a tour). Enable opens the window,
 * and enabled decides whether Unity calls OnGUI and Update: the window lists the tours with their
 * summaries; a started tour sends the avatar to each step's point and shows the step's name and
 * text while its sound plays. Reset closes the window and frees the tour's current sound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class ParcoursManager : MonoBehaviour
{
    public GUISkin skin;

    private static ParcoursManager myInstance;
    private List<Parcours> parcours;
    private Parcours current;
    private ParcoursStep playing;
    private AudioSource source;
    private Vector2 scrollview;
    private Rect window = new Rect(20, 80, 400, 360);

    public void Awake()
    {
        if (myInstance == null)
            myInstance = this;
        else {
            Destroy(gameObject);
            return;
        }
    }

    public void Start()
    {
        DontDestroyOnLoad(this);
        source = GetComponent<AudioSource>();
        enabled = false;
    }

    public static ParcoursManager Instance
    {
        get {
            return myInstance;
    }   }

    public void Init()
    {
        if (parcours == null) {
            parcours = new List<Parcours>();
            BundleManager.Instance.Download(ConnectionManager.adminDir + "get-parcours-list", ParseList);
        }
    }

    private void ParseList(WWW www)
    {
        if (www.error != null) {
            Debug.Log("Error with the tour list : " + www.url + " " + www.error);
            return;
        }
        foreach (string line in www.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
            string[] fields = line.Split(';');
            if (fields.Length > 2) {
                parcours.Add(new Parcours(int.Parse(fields[0]), fields[1], fields[2], true));
            }
        }
    }

    public void Enable()
    {
        if (enabled) {
            return;
        }
        enabled = true;
        scrollview = Vector2.zero;
        InteractiveMenuManager.Instance.EnableRollOver = false;
    }

    public void Reset()
    {
        if (current != null) {
            current.Clean();
            current = null;
        }
        playing = null;
        source.Stop();
        source.clip = null;
        if (enabled) {
            enabled = false;
            InteractiveMenuManager.Instance.EnableRollOver = true;
        }
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        return enabled && window.Contains(pos);
    }

    /// <summary>
    /// Once the tour is ready, the current step's sound is downloaded; it plays when it arrives.
    /// Changing step sets playing back to null.
    /// </summary>
    private void Update()
    {
        if (current == null || !current.IsReady()) {
            return;
        }
        if (playing == null) {
            playing = current.CurrentStep;
            source.Stop();
            source.clip = null;
            if (playing.Url != string.Empty) {
                playing.Load();
            }
        }
        else if (source.clip == null && playing.Sound != null) {
            source.clip = playing.Sound;
            source.Play();
        }
    }

    private void OnGUI()
    {
        GUI.skin = skin;
        GUIStyle button = skin.GetStyle("InteractionButton");
        Parcours chosen = null;

        GUI.Box(window, current == null ? "Parcours" : current.Title);
        GUILayout.BeginArea(new Rect(window.x + 10, window.y + 30, window.width - 20, window.height - 50 - button.fixedHeight));
        if (current == null) {
            scrollview = GUILayout.BeginScrollView(scrollview);
            foreach (Parcours p in parcours) {
                GUILayout.Label(p.Title);
                GUILayout.Label(p.Summary);
                if (GUILayout.Button("Commencer", button)) {
                    chosen = p;
                }
                GUILayout.Space(10);
            }
            GUILayout.EndScrollView();
        }
        else if (current.IsReady()) {
            GUILayout.Label(current.CurrentStep.Name);
            GUILayout.Label(current.CurrentStep.Text);
        }
        else {
            GUILayout.Label("Chargement du parcours...");
        }
        GUILayout.EndArea();

        // The tour starts after the layout, so the controls of this frame stay the same.
        if (chosen != null) {
            current = chosen;
            playing = null;
            current.Load();
        }

        float y = window.y + window.height - 10 - button.fixedHeight;
        if (current != null && current.IsReady()) {
            if (GUI.Button(new Rect(window.x + 10, y, button.fixedWidth, button.fixedHeight), "Précédent", button)) {
                current.PreviousStep(true);
                playing = null;
            }
            if (GUI.Button(new Rect(window.x + 20 + button.fixedWidth, y, button.fixedWidth, button.fixedHeight), "Suivant", button)) {
                current.NextStep(true);
                playing = null;
            }
        }
        if (GUI.Button(new Rect(window.x + window.width - 10 - button.fixedWidth, y, button.fixedWidth, button.fixedHeight), "Fermer", button)) {
            Reset();
        }
    }
}
