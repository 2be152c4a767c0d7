/*
 * The room's public chat, the chat's first tab. Creating it sets the style and the sender colour
 * that every chat draws its messages with.
 */
using UnityEngine;

public class PublicChat : BaseChat
{
    public PublicChat(GUIStyle chatStyle, Color sender)
    {
        style = chatStyle;
        senderColor = sender;
    }

    public void Clear()
    {
        finalize();
    }
}
