/*
 * Describes one guided visit: title, uid, start and end times, RoomFlag status and the canModif
 * flag.
 */
using System;

public struct GuidedVisit
{
    public string title;
    public string uid;
    public DateTime start;
    public DateTime end;
    public RoomFlag status;
    public bool canModif;
}
