/*
 * Sits on each object tagged InteractObject; Enable opens or closes its window.
 */
using UnityEngine;

public class InteractiveObject : MonoBehaviour
{
    private static Rect windowRect;

    public static bool IsPositionInsideTheWindow(Vector2 pos)
    {
        return windowRect.Contains(pos);
    }

    public void Enable(bool enable)
    {
        enabled = enable;
    }
}
