/*
 * An immediate-mode Unity GUI window, redrawn every frame through Display, that lists guided
 * visits and lets staff act on them. Enable resets the window's state and asks the extension
 * manager for the visit list, which is handed back later through ComputeVisitList;
 * UpdateCreatedRoomInfo, StartEvent and CloseEvent then patch single statuses in that list. Admins
 * and guides get a side grid switching between the visit list, bulk user commands and step
 * controls for the current visit, while other users see only the visit list. The static
 * currentEvent, replaced by SetVisitID, feeds the step panel, and Close turns roll-over back on
 * after Enable turned it off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

public class VisitWindow
{
    /// <summary>
    /// Grid labels; their index order must match the Option enum, since Display casts the selected
    /// index straight to Option.
    /// </summary>
    private readonly string[] startingRoomOptions = new string[] { "VISITES", "COMMANDES" };
    /// <summary>
    /// The extra third label maps to Option.CURRENT_VISIT, so the step panel can only be chosen
    /// outside the starting room.
    /// </summary>
    private readonly string[] eventRoomOptions = new string[] { "VISITES", "COMMANDES", "ETAPES" };
    private Rect adminWindow;
    private bool show;
    private GUIStyle interactionStyle;
    private int selectedOption;
    private Vector2 scrollviewVisit;
    private Vector2 scrollviewCommand;
    /// <summary>
    /// Checked users keyed by user name with the User as value; a present key means the row is
    /// checked. Cleared on Enable and after every bulk action.
    /// </summary>
    private Hashtable multipleSelection;
    private GUISkin skin;
    /// <summary>
    /// Replaced wholesale by ComputeVisitList and emptied by Reset; status changes are written into
    /// this array in place.
    /// </summary>
    private GuidedVisit[] visits;
    /// <summary>
    /// Static, so every window instance shares the same current visit; SetVisitID disposes the
    /// previous one before replacing it.
    /// </summary>
    public static Parcours currentEvent;

    public VisitWindow(float w, float h, GUIStyle s, GUISkin _skin)
    {
        adminWindow = new Rect(0, 0, w, h);
        show = false;
        interactionStyle = s;
        skin      = _skin;
        multipleSelection = new Hashtable();
        visits    = new GuidedVisit[0];
    }

    public void Enable()
    {
        // Returning early while already shown keeps the selection and scroll positions and avoids
        // requesting the visit list again.
        if (show)
        {
            return;
        }

        multipleSelection.Clear();
        scrollviewVisit   = Vector2.zero;
        scrollviewCommand = Vector2.zero;
        show = true;
        selectedOption = 0;
        // Until ComputeVisitList is called, whatever array is already held in visits is what gets
        // drawn.
        ConnectionManager.Instance.GetExtensionManager.GetVisitList();
        // Roll-over stays off while the window is open; Close turns it back on.
        InteractiveMenuManager.Instance.EnableRollOver = false;
    }

    public void Reset()
    {
        // Unlike Close, this also empties the visit list and does not touch roll-over.
        visits = new GuidedVisit[0];
        show = false;
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        // A hidden window never claims a position, so input there is left to whatever lies
        // underneath.
        return show ? adminWindow.Contains(pos) : false;
    }

    public bool IsActive()
    {
        return show;
    }

    public void SetVisitID(int id)
    {
        // An id of 0 means no current visit: any existing Parcours is disposed and the field
        // cleared.
        if (id == 0)
        {
            if (currentEvent != null)
            {
                currentEvent.Dispose();
            }
            currentEvent = null;
        }
        else
        {
            if (currentEvent != null)
            {
                currentEvent.Dispose();
            }
            // The new Parcours only gets its id here; Load is called immediately, and the step
            // panel waits on IsReady before using it.
            currentEvent = new Parcours(id, String.Empty, String.Empty, false);
            currentEvent.Load();
        }
    }

    public void Display(AuthorizationLevel level)
    {
        if (!show)
        {
            return;
        }

        // Recentred every frame so it follows screen resizes, e.g. a 1920-wide screen and a
        // 600-wide window give x = 660.
        adminWindow.x = (Screen.width - adminWindow.width) * 0.5f;
        adminWindow.y = (Screen.height - adminWindow.height) * 0.5f;

        if (level == AuthorizationLevel.ADMIN || level == AuthorizationLevel.GUIDE)
        {
            // A 100-wide option strip below the 23-high title bar; starting at +22 lets it overlap
            // the bar by one pixel so borders merge.
            var selectionRect = new Rect(adminWindow.x, adminWindow.y + 22, 100, adminWindow.height - 23);

            GUI.Box(selectionRect, string.Empty);
            // The option set depends on the room last joined, compared by name with the starting
            // room.
            if (ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.Name == ConnectionManager.startingRoom)
            {
                selectedOption = GUI.SelectionGrid(selectionRect, selectedOption, startingRoomOptions, 1, interactionStyle);
            }
            else
            {
                selectedOption = GUI.SelectionGrid(selectionRect, selectedOption, eventRoomOptions, 1, interactionStyle);
            }
            GUI.Box(new Rect(adminWindow.x, adminWindow.y, adminWindow.width, 23), "Administration");
            // The content zone starts at x + 99, overlapping the strip by one pixel, and takes the
            // rest of the width.
            DisplayOptions(new Rect(adminWindow.x + 99, adminWindow.y + 22, adminWindow.width - 99, adminWindow.height - 23), (Option)selectedOption, level);
        }
        else
        {
            GUI.Box(new Rect(adminWindow.x, adminWindow.y, adminWindow.width, 23), "Les visites ouvertes");
            var zone = new Rect(adminWindow.x, adminWindow.y + 22, adminWindow.width, adminWindow.height - 23);
            GUI.Box(zone, string.Empty);
            DisplayVisitList(zone, level);
        }
    }

    private void DisplayOptions(Rect zone, Option option, AuthorizationLevel level)
    {
        GUI.Box(zone, string.Empty);
        switch (option)
        {
            case Option.VISITS:
                DisplayVisitList(zone, level);
                break;

            case Option.COMMANDS:
                DisplayCommandOptions(zone);
                break;

            case Option.CURRENT_VISIT:
                DisplayCurrentVisitOptions(zone);
                break;
        }
    }

    private void DisplayCurrentVisitOptions(Rect zone)
    {
        // startX right-aligns a button 20 pixels from the zone's right edge; startX2 is the left
        // margin used for labels.
        float startX  = zone.x + zone.width - 20 - interactionStyle.fixedWidth;
        float startX2 = zone.x + 20;

        if (currentEvent != null && currentEvent.IsReady())
        {
            float startY  = zone.y + 20;
            // The shared skin's label size is raised to 14 only to measure and draw the title,
            // then restored so later labels are unaffected. Centering example: zone width 500 and
            // a 120-wide title give an offset of 190.
            int   tempSize = GUI.skin.label.fontSize;
            GUI.skin.label.fontSize = 14;
            GUIContent title = new GUIContent(currentEvent.CurrentStep.Name);
            Vector2 size = GUI.skin.label.CalcSize(title);
            GUI.Label(new Rect(zone.x + (zone.width - size.x) * 0.5f, startY, 200, 30), title);
            GUI.skin.label.fontSize = tempSize;

            startY += 50;
            GUI.Label(new Rect(startX2, startY, 200, 50), "Aller à ce point de la visite");
            if (GUI.Button(new Rect(startX, startY, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "GO", interactionStyle))
            {
                currentEvent.MoveTo();
            }

            startY += 50;
            GUI.Label(new Rect(startX2, startY, 200, 50), "Réunir les participants");
            if (GUI.Button(new Rect(startX, startY, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Réunir", interactionStyle))
            {
                ConnectionManager.Instance.GetExtensionManager.GatherEveryone();
            }

            // This row sits two button heights plus two 20-pixel margins above the bottom, leaving
            // room for the Fermer row under it. Short-circuiting means no Précédent button on the
            // first step and no Suivant on the last.
            startY = zone.y + zone.height - 2 * (20 + interactionStyle.fixedHeight);
            if (!currentEvent.IsCurrentStepFirst() && GUI.Button(new Rect(startX2, startY, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Précédent", interactionStyle))
            {
                currentEvent.PreviousStep(false);
            }
            if (!currentEvent.IsCurrentStepLast() && GUI.Button(new Rect(startX, startY, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Suivant", interactionStyle))
            {
                currentEvent.NextStep(false);
            }
        }

        // Fermer is drawn even when no visit is loaded or ready, so the panel can always be
        // closed.
        if (GUI.Button(new Rect(startX, zone.y + zone.height - 20 - interactionStyle.fixedHeight, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Fermer", interactionStyle))
        {
            Close();
        }
    }

    // Affiche la liste des visites que l'utilisateur peut rejoindre ou modifier.
    // Le bouton se lit comme suit : on rejoint la visite si on est pas animateur, on peut modifier la visite si étant animateur.
    private void DisplayVisitList(Rect zone, AuthorizationLevel level)
    {
        // The scroll area stops 30 pixels plus one button height above the bottom, keeping the
        // Fermer button outside the scrolled content.
        GUILayout.BeginArea(new Rect(zone.x, zone.y, zone.width, zone.height - 30 - interactionStyle.fixedHeight));
        scrollviewVisit = GUILayout.BeginScrollView(scrollviewVisit);
        GUILayout.BeginVertical();

        string room = ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.Name;

        foreach (GuidedVisit g in visits)
        {
            // Closed visits are never listed, whatever the user's level.
            if (g.status == RoomFlag.CLOSED)
            {
                continue;
            }

            GUILayout.Space(5);
            GUILayout.BeginHorizontal();
                GUILayout.Space(20);
                GUILayout.Label(g.title);
                GUILayout.Space(20);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
                GUILayout.Space(40);
                // Dates are formatted with the thread's current culture; the literal "à" sits
                // inside the format pattern.
                GUILayout.Label("Débute le " + g.start.ToString("d MMM yyyy à HH:mm:ss"));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
                GUILayout.Space(40);
                GUILayout.Label("Se termine à " + g.end.ToString("d MMM yyyy à HH:mm:ss"));
            GUILayout.EndHorizontal();

            GUILayout.Space(5);
            GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                // Admins, or users allowed to modify this visit, get management buttons chosen by
                // status; everyone else can only join visits that are running.
                if (level == AuthorizationLevel.ADMIN || g.canModif)
                {
                    switch(g.status)
                    {
                        // No room exists yet, so the only action offered is creating one.
                        case RoomFlag.NOT_STARTED_NO_ROOM:
                            if (GUILayout.Button("Créer", interactionStyle))
                            {
                                ConnectionManager.Instance.GetExtensionManager.CreateEventRoom(g.uid);
                            }
                            break;

                        case RoomFlag.CREATE_BUT_NOT_OPENED:
                            // A visit's room name is its uid, so the join button is hidden when
                            // the user is already in that room.
                            if (room != g.uid)
                            {
                                if (GUILayout.Button("Rejoindre", interactionStyle))
                                {
                                    ConnectionManager.Instance.GetExtensionManager.JoinRoom(g.uid);
                                }
                                GUILayout.Space(20);
                            }
                            if (GUILayout.Button("Ouvrir", interactionStyle))
                            {
                                ConnectionManager.Instance.GetExtensionManager.OpenEvent(g.uid);
                            }
                            break;

                        // All three running states offer the same pair: join if elsewhere, and
                        // Terminer to close the event.
                        case RoomFlag.OPENED:
                        case RoomFlag.IN_SESSION:
                        case RoomFlag.ENDED_BUT_OPENED:
                            if (room != g.uid)
                            {
                                if (GUILayout.Button("Rejoindre", interactionStyle))
                                {
                                    ConnectionManager.Instance.GetExtensionManager.JoinRoom(g.uid);
                                }
                                GUILayout.Space(20);
                            }
                            if (GUILayout.Button("Terminer", interactionStyle))
                            {
                                ConnectionManager.Instance.GetExtensionManager.CloseEvent(g.uid);
                            }
                            break;
                    }
                }
                else if (g.status == RoomFlag.OPENED || g.status == RoomFlag.IN_SESSION || g.status == RoomFlag.ENDED_BUT_OPENED)
                {
                    if (room != g.uid)
                    {
                        if (GUILayout.Button("Rejoindre", interactionStyle))
                        {
                            ConnectionManager.Instance.GetExtensionManager.JoinRoom(g.uid);
                        }
                    }   
                }
                GUILayout.Space(18);
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            // A button styled as a separator line; its click result is ignored.
            GUILayout.Button(string.Empty, "Separateur");
        }

        GUILayout.EndVertical();
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        if (GUI.Button(new Rect(zone.x + zone.width - 20 - interactionStyle.fixedWidth, zone.y + zone.height - 20 - interactionStyle.fixedHeight, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Fermer", interactionStyle))
        {
            Close();
        }
    }

    private void DisplayCommandOptions(Rect zone)
    {
        float startY = zone.y + 10;
        // Four 45-wide buttons with 10-pixel gaps take 4 × 45 + 3 × 10 = 210 pixels, centred in
        // the zone.
        float startX = zone.x + (zone.width - 210) * 0.5f;

        // Buttons carry no text; the GUIContent tooltip carries the TooltipType value, and the
        // named style supplies the icon.
        if (GUI.Button(new Rect(startX, startY, 45, 45), new GUIContent(String.Empty, TooltipType.KICK), "KickUser"))
        {
            KickUsers();
        }

        if (GUI.Button(new Rect(startX + 55, startY, 45, 45), new GUIContent(String.Empty, TooltipType.VOICE_ON), "GiveSpeech"))
        {
            GiveVoice();
        }

        if (GUI.Button(new Rect(startX + 110, startY, 45, 45), new GUIContent(String.Empty, TooltipType.VOICE_OFF), "RemoveSpeech"))
        {
            RemoveVoice();
        }

        if (GUI.Button(new Rect(startX + 165, startY, 45, 45), new GUIContent(String.Empty, TooltipType.GATHER), "GatherButton"))
        {
            ConnectionManager.Instance.GetExtensionManager.GatherEveryone();
        }

        startY += 55;
        GUI.Button(new Rect(zone.x, startY, zone.width, 2), String.Empty, "Separateur");

        GUILayout.BeginArea(new Rect(zone.x + 10, startY, zone.width - 20, zone.height - 80 - interactionStyle.fixedHeight));
        scrollviewCommand = GUILayout.BeginScrollView(scrollviewCommand);
        GUILayout.BeginVertical();

        string s;
        Texture2D microImage = ChatManager.Instance.microImage;
        // Every user gets a horizontal group, but null users and the local user leave it empty, so
        // they can't be selected or kicked.
        foreach (User u in ChatManager.Instance.GetUserList())
        {
            GUILayout.BeginHorizontal();
            if (u != null && !u.IsItMe)
            {
                s = u.Name;
                // Acts as a checkbox: an unchecked row draws RadioOFF and a click adds the user; a
                // checked row draws RadioON and a click removes it. Users with the same name share
                // one entry.
                if (multipleSelection[s] == null)
                {
                    if (GUILayout.Button(String.Empty, skin.GetStyle("RadioOFF")))
                    {
                        multipleSelection[s] = u;
                    }
                }
                else if (GUILayout.Button(String.Empty, skin.GetStyle("RadioON")))
                {
                    multipleSelection.Remove(s);
                }

                // User variable "m" shows the microphone icon when true; otherwise a spacer of the
                // icon's width keeps names aligned. Any exception while reading it is swallowed,
                // leaving neither icon nor spacer.
                try
                {
                    if (u.GetVariable("m").GetBoolValue())
                    {
                        GUILayout.Label(microImage);
                    }
                    else
                    {
                        GUILayout.Space(microImage.width);
                    }
                }
                catch (Exception){}

                GUILayout.Label(u.Name);
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        if (GUI.Button(new Rect(zone.x + zone.width - 20 - interactionStyle.fixedWidth, zone.y + zone.height - 20 - interactionStyle.fixedHeight, interactionStyle.fixedWidth, interactionStyle.fixedHeight), "Fermer", interactionStyle))
        {
            Close();
        }
    }

    private void Close()
    {
        InteractiveMenuManager.Instance.EnableRollOver = true;
        show = false;
    }

    private void KickUsers()
    {
        // Nothing to send when no user is checked.
        if (multipleSelection.Count == 0) return;

        CustomExtensionManager em = ConnectionManager.Instance.GetExtensionManager;

        // One kick request per checked user; clearing afterwards means the next action starts from
        // an empty selection.
        foreach (User u in multipleSelection.Values)
        {
            em.KickUser(u);
        }

        multipleSelection.Clear();
    }

    private void GiveVoice()
    {
        if (multipleSelection.Count == 0) return;

        CustomExtensionManager em = ConnectionManager.Instance.GetExtensionManager;

        // Same pattern as KickUsers, enabling the microphone for each checked user.
        foreach (User u in multipleSelection.Values)
        {
            em.EnableMicroFor(u);
        }

        multipleSelection.Clear();
    }

    private void RemoveVoice()
    {
        if (multipleSelection.Count == 0) return;

        CustomExtensionManager em = ConnectionManager.Instance.GetExtensionManager;

        // Same pattern again, disabling the microphone for each checked user.
        foreach (User u in multipleSelection.Values)
        {
            em.DisableMicroFor(u);
        }

        multipleSelection.Clear();
    }

    public void ComputeVisitList(GuidedVisit[] tab)
    {
        // A new array is filled from the given one, so later element swaps in the caller's array
        // don't change this list; a null argument throws here.
        visits = new GuidedVisit[tab.Length];
        Array.Copy(tab, visits, tab.Length);
    }

    public void UpdateCreatedRoomInfo(string uid)
    {
        // Linear search by uid; only the first match is updated and an unknown uid is ignored. The
        // change is local until the next full list arrives.
        for (int i = 0; i < visits.Length; i++)
        {
            if (visits[i].uid == uid)
            {
                visits[i].status = RoomFlag.CREATE_BUT_NOT_OPENED;
                return;
            }
        }
    }

    /// <summary>
    /// Marking a visit CLOSED hides it from DisplayVisitList on the next frame.
    /// </summary>
    public void CloseEvent(string uid)
    {
        for (int i = 0; i < visits.Length; i++)
        {
            if (visits[i].uid == uid)
            {
                visits[i].status = RoomFlag.CLOSED;
                return;
            }
        }
    }

    /// <summary>
    /// Setting OPENED switches the buttons shown for this visit to join and Terminer.
    /// </summary>
    public void StartEvent(string uid)
    {
        for (int i = 0; i < visits.Length; i++)
        {
            if (visits[i].uid == uid)
            {
                visits[i].status = RoomFlag.OPENED;
                return;
            }
        }
    }
    
    /// <summary>
    /// Values follow the order of the grid labels, so the selected grid index converts to an Option
    /// directly.
    /// </summary>
    private enum Option
    {
        VISITS,
        COMMANDS,
        CURRENT_VISIT
    }
}
