/*
 * Keeps a bounded history of chat lines and draws it with Unity's GUILayout. AddMessage measures
 * each line once with the shared static style and stores the size in a ChatMessage.
 * DisplayMaximizedChatMessage must run inside an OnGUI pass; it uses the stored width to pick a
 * layout and clears the new-message flag. style and senderColor are static, so all chats share
 * them, and style must be set before the first AddMessage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public abstract class BaseChat
{
        /// <summary>
        /// Oldest line first; AddMessage drops index 0 once the list holds ChatManager.maxMessage
        /// entries.
        /// </summary>
        protected List<ChatMessage> list;
        /// <summary>
        /// Shared by all chats; labels recolour it briefly and set it back to white, so later
        /// labels draw white.
        /// </summary>
        protected static GUIStyle style;
        protected static Color senderColor;
        /// <summary>
        /// Set by AddMessage and cleared when the maximized view is drawn.
        /// </summary>
        protected bool hasNewMessage;

        public BaseChat()
        {
                list = new List<ChatMessage>();
                hasNewMessage = false;
        }

        /// <summary>
        /// A null sender marks a line drawn alone in red; a null msg marks a disconnection notice.
        /// </summary>
        public void AddMessage(string d, string sender, string msg, float maxWidth)
        {
                if (list.Count == ChatManager.maxMessage)
                        list.RemoveAt(0);

                GUIContent content;
                if (sender == null)
                        content = new GUIContent(msg);
                else if (msg == null)
                        content = new GUIContent("[" + sender + "] ");
                else
                        content = new GUIContent("[" + sender + "] " + msg);

                // Unwrapped width; the display compares it with maxLength to put sender and
                // message on one row or two.
                Vector2 size = style.CalcSize(content);
                float newHeight = style.CalcHeight(content, maxWidth);

                list.Add(new ChatMessage(d, sender, msg, size.x, newHeight));

                hasNewMessage = true;
        }

        public bool HasNewMessage()
        {
                return hasNewMessage;
        }

        public void DisplayMaximizedChatMessage(float maxLength)
        {
                hasNewMessage = false;
                string txt;

                foreach (ChatMessage msg in list)
                {
                        GUILayout.BeginHorizontal();
                        if (msg.Sender == null)
                        {
                                style.normal.textColor = Color.red;
                                GUILayout.Label(msg.Message, style);
                                style.normal.textColor = Color.white;
                        }
                        else if (msg.Message == null)
                        {
                                style.normal.textColor = Color.red;
                                GUILayout.Label(msg.Sender + " s'est déconnecté.", style);
                                style.normal.textColor = Color.white;
                        }
                        else if (msg.Width > maxLength)
                        {
                                style.normal.textColor = senderColor;
                                GUILayout.Label(msg.Sender, style);
                                style.normal.textColor = Color.white;
                                // Closes the sender row early; the BeginHorizontal below opens the
                                // message row, which is closed after the branches, so begin and
                                // end calls stay paired.
                                GUILayout.FlexibleSpace();
                                GUILayout.EndHorizontal();

                                GUILayout.BeginHorizontal();
                                GUILayout.Label(msg.Message, style);
                                // GetLastRect only holds the label's real rectangle during
                                // Repaint, so the click test runs there.
                                if (Event.current.type == EventType.Repaint)
                                {
                                        try
                                        {
                                                txt = msg.Message;
                                                if (Input.GetMouseButtonDown(0) && GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
                                                {
                                                        int substringPosition = style.GetCursorStringIndex(GUILayoutUtility.GetLastRect(), new GUIContent(txt), Event.current.mousePosition);
                                                        if (txt[substringPosition] != ' ')
                                                        {
                                                                int posX = txt.Substring(0, substringPosition).LastIndexOf(' ');
                                                                if (posX == -1) posX = 0;
                                                                int posY = txt.Substring(substringPosition).IndexOf(' ');
                                                                if (posY == -1) posY = txt.Length - posX;
                                                                else posY = substringPosition + posY - posX;
                                                                txt = txt.Substring(posX, posY);
                                                                // The Uri constructor throws on text that is not a
                                                                // valid URI, so only parseable words reach
                                                                // OpenPopup; the empty catch discards that and any
                                                                // index error.
                                                                new Uri(txt);
                                                                JavascriptHandler.OpenPopup(txt, string.Empty);
                                                        }
                                                }
                                        }
                                        catch (Exception) { }
                                }
                        }
                        else
                        {
                                style.normal.textColor = senderColor;
                                GUILayout.Label(msg.Sender, style);
                                style.normal.textColor = Color.white;
                                GUILayout.Space(2);
                                GUILayout.Label(msg.Message, style);
                                // Same click-to-open-word handling as the wide layout.
                                if (Event.current.type == EventType.Repaint)
                                {
                                        try
                                        {
                                                txt = msg.Message;
                                                if (Input.GetMouseButtonDown(0) && GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
                                                {
                                                        int substringPosition = style.GetCursorStringIndex(GUILayoutUtility.GetLastRect(), new GUIContent(txt), Event.current.mousePosition);
                                                        if (txt[substringPosition] != ' ')
                                                        {
                                                                int posX = txt.Substring(0, substringPosition).LastIndexOf(' ');
                                                                if (posX == -1) posX = 0;
                                                                int posY = txt.Substring(substringPosition).IndexOf(' ');
                                                                if (posY == -1) posY = txt.Length - posX;
                                                                else posY = substringPosition + posY - posX;
                                                                txt = txt.Substring(posX, posY);
                                                                new Uri(txt);
                                                                JavascriptHandler.OpenPopup(txt, string.Empty);
                                                        }
                                                }
                                        }
                                        catch (Exception) { }
                                }
                        }
                        // Left-aligns the row's content before closing it.
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        GUILayout.Space(5);
                }
        }

        /// <summary>
        /// A plain method, not a C# finalizer, so it runs only when called; hasNewMessage is left
        /// unchanged.
        /// </summary>
        protected void finalize()
        {
                list.Clear();
        }
}
