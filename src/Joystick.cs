/*
 * The on-screen joystick. A finger that starts inside touchZone drives position, each axis in
 * -1..1 from the zone's centre; without such a finger the arrow keys' axes drive it.
 */
using UnityEngine;

public class Joystick : MonoBehaviour
{
    // In screen pixels, origin at the bottom left as touches are.
    public Rect touchZone = new Rect(20, 20, 160, 160);
    public Vector2 position = Vector2.zero;

    private Boundary guiBoundary = new Boundary();
    private int lastFingerId = -1;

    private void Start()
    {
        guiBoundary.min = new Vector2(touchZone.xMin, touchZone.yMin);
        guiBoundary.max = new Vector2(touchZone.xMax, touchZone.yMax);
    }

    private void Update()
    {
        bool tracked = false;

        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);

            if (touch.fingerId != lastFingerId && (lastFingerId != -1 || touch.phase != TouchPhase.Began || !touchZone.Contains(touch.position)))
                continue;

            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                lastFingerId = -1;
                continue;
            }

            lastFingerId = touch.fingerId;
            tracked = true;

            Vector2 centre = (guiBoundary.min + guiBoundary.max) * 0.5f;
            Vector2 half = (guiBoundary.max - guiBoundary.min) * 0.5f;
            position = new Vector2(Mathf.Clamp((touch.position.x - centre.x) / half.x, -1, 1),
                                   Mathf.Clamp((touch.position.y - centre.y) / half.y, -1, 1));
        }

        if (!tracked)
        {
            lastFingerId = -1;
            position = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        }
    }
}
