/*
 * A point of the map: its uid (the one tours name as TargetUid), its name, the position of its
 * icon on the map texture, and the world position and rotation given to the avatar sent there.
 * The tooltip is one of the MapToolTipType codes.
 */
using UnityEngine;

public class PointOfInterest
{
    public string uid;
    public string name;
    public Vector2 iconPos;
    public Vector3 worldPos;
    public Quaternion worldRot;
    public string tooltip;

    public PointOfInterest(string id, string n, Vector2 icon, Vector3 pos, Vector3 rot, string tip)
    {
        uid = id;
        name = n;
        iconPos = icon;
        worldPos = pos;
        worldRot = Quaternion.Euler(rot);
        tooltip = tip;
    }
}
