/*
 * Sits on remote avatars and plays the voice samples received for them.
 */
using UnityEngine;

public class VoiceChatPlayer : MonoBehaviour
{
    public void OnNewSample(VoiceChatPacket packet)
    {
    }
}
