/*
 * Client side of a guided-visit exchange with a SmartFoxServer extension. Outgoing calls send an
 * ExtensionRequest named by the command prefix plus one letter. Each first checks the connection,
 * calling ConnectionManager.Reset instead of sending when it is down, and stamps a user property
 * with the tick count. OnExtensionResponse routes replies by letter to handlers that unpack the
 * SFSObject and pass results to InteractiveMenuManager, except F, which moves the avatar to the
 * nearest guide. The guide list is static, so it persists across instances until CleanGuideList
 * clears it or removes an entry.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;

public class VisitEventManager
{
        /// <summary>
        /// Realtime of the last accepted GuideReturn, used for its 2-second throttle.
        /// </summary>
        private float guideTimer;

        public VisitEventManager()
        {
                guideTimer = 0f;
        }

        /// <summary>
        /// Prefix shared by every request name; the suffix letters the senders use also appear as
        /// cases in OnExtensionResponse.
        /// </summary>
        private string command = "P.";

        /// <summary>
        /// Guides seen so far; entries may later be destroyed, which the nearest-guide search
        /// skips.
        /// </summary>
        private static List<GameObject> guides = new List<GameObject>();

        public static void CleanGuideList()
        {
                guides.Clear();
        }

       public static void CleanGuideList(GameObject go)
        {
                guides.Remove(go);
        }

        public void OnExtensionResponse(String cmd, SFSObject param)
        {
                // Unknown letters are ignored. The SFSObject argument selects the private
                // CloseEvent overload, not the public one taking a uid string.
                switch (cmd)
                {
                        case "A":
                                ComputeEventList(param);
                                break;

                        case "D":
                                UpdateRoomInfo(param);
                                break;

                        case "C":
                                CloseEvent(param);
                                break;

                        case "B":
                                StartEvent(param);
                                break;

                        case "E":
                                UpdateVisit(param);
                                break;

                        case "F":
                                TeleportToGuide(param);
                                break;

                        default:
                                break;
                }
        }

        private void TeleportToGuide(SFSObject param)
        {
                if (param.Size() == 0)
                        return;

                int i = 0;
                String key;
                String guideNameOrigin;

                Room room = ConnectionManager.Instance.GetSFSClient.LastJoinedRoom;
                User u;
                object o;
                GameObject go = null;
                // Reads names under keys "0", "1" and so on, and stops at the first missing key,
                // so a gap hides later names. Each name must be a user in the last joined room
                // with a GO property holding its GameObject; any other name is skipped.
                while (true)
                {
                        key = i.ToString();
                        if (param.ContainsKey(key))
                        {
                                guideNameOrigin = param.GetUtfString(key);
                                if ((u = room.GetUserByName(guideNameOrigin)) != null && u.Properties.TryGetValue("GO", out o))
                                  {
                                          go = (GameObject)o;
                                          if (!guides.Contains(go))
                                                  guides.Add(go);
                                  }
                                i++;
                        }
                        else
                                break;
                }

                if (guides.Count == 0)
                        return;

                // Picks the nearest live guide by squared distance, which orders the same as
                // distance without a square root; Unity's null check also skips destroyed objects.
                float best = float.PositiveInfinity;
                float current;


                Transform myTransform = ConnectionManager.Instance.GetAvatarManager.Avatar.transform;

                foreach (GameObject g in guides)
                {
                        if (g != null)
                        {
                                current = (myTransform.position - g.transform.position).sqrMagnitude;
                                if (best > current)
                                {
                                        go = g;
                                        best = current;
                                }
                        }
                }

                if (go != null)
                {
                        myTransform = go.transform;
                        // Passes the guide's position and rotation to the avatar's
                        // AnimateMyAvatar.LetsGoIdle.
                        ConnectionManager.Instance.GetAvatarManager.Avatar.GetComponent<AnimateMyAvatar>()
                                .LetsGoIdle(myTransform.position, myTransform.rotation);
                }
        }

        private void UpdateVisit(SFSObject param)
        {
                InteractiveMenuManager.Instance.SetVisitID(param.GetInt("I"));
        }

        private void CloseEvent(SFSObject param)
        {
                InteractiveMenuManager.Instance.CloseEvent(param.GetUtfString("a"));
        }

        private void StartEvent(SFSObject param)
        {
                InteractiveMenuManager.Instance.StartEvent(param.GetUtfString("a"));
        }

        private void ComputeEventList(SFSObject param)
        {
                // Entries are nested objects keyed "0" to count-1, one per visit, stored in that
                // order in the array.
                int count = param.Size();
                GuidedVisit[] list = new GuidedVisit[count];
                SFSObject info;
                GuidedVisit visit;
                for (int i = 0; i < count; i++)
                {
                        info = (SFSObject)param.GetSFSObject(i.ToString());
                        visit = new GuidedVisit();
                        visit.title = info.GetUtfString("=");
                        visit.uid = info.GetUtfString("a");
                        visit.status = (RoomFlag)info.GetInt("F");
                        // Only the first 19 characters are parsed, so trailing text is ignored and
                        // a shorter string makes Substring throw.
                        visit.start = DateTime.Parse(info.GetUtfString("s").Substring(0, 19));
                        string s = info.GetUtfString("t");
                        // More than 8 characters is read as an absolute end time; otherwise it is
                        // read as a duration added to start, e.g. "01:30:00" gives start plus 1 h
                        // 30 min. An unparseable duration leaves end unassigned.
                        if (s.Length > 8)
                        {
                                visit.end = DateTime.Parse(s);
                        }
                        else
                        {
                                TimeSpan ts;
                                if (TimeSpan.TryParse(s, out ts))
                                        visit.end = visit.start.Add(ts);
                        }

                        // True whenever the key is present, whatever its value.
                        visit.canModif = info.ContainsKey("i");
                        list[i] = visit;
                }
                InteractiveMenuManager.Instance.ComputeVisitList(list);
        }

        private void UpdateRoomInfo(SFSObject param)
        {
                InteractiveMenuManager.Instance.UpdateCreatedRoomInfo(param.GetUtfString("a"));
        }

        public void GetVisitList()
        {
                SmartFox sfs = ConnectionManager.Instance.GetSFSClient;

                if (!sfs.IsConnected)
                {
                        ConnectionManager.Instance.Reset();
                        return;
                }
                // Masking with Int32.MaxValue clears the sign bit, so the stamp stays non-negative
                // after TickCount wraps; e.g. -5 becomes 2147483643.
                sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;

                ISFSObject parameters = new SFSObject();
                // Sends an empty parameter object.
                sfs.Send(new ExtensionRequest(command + "A", parameters));
        }

        public void CreateEventRoom(String uid)
        {
                SmartFox sfs = ConnectionManager.Instance.GetSFSClient;

                SFSObject parameters = new SFSObject();
                parameters.PutUtfString("a", uid);

                if (!sfs.IsConnected)
                {
                        ConnectionManager.Instance.Reset();
                        return;
                }
                sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
                sfs.Send(new ExtensionRequest(command + "D", parameters));
        }

        public void OpenEvent(String uid)
        {
                SmartFox sfs = ConnectionManager.Instance.GetSFSClient;

                SFSObject parameters = new SFSObject();
                parameters.PutUtfString("a", uid);

                if (!sfs.IsConnected)
                {
                        ConnectionManager.Instance.Reset();
                        return;
                }
                sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
                sfs.Send(new ExtensionRequest(command + "B", parameters));
        }

        /// <summary>
        /// Public request method with the same name as the private reply handler; the two are told
        /// apart by argument type.
        /// </summary>
        public void CloseEvent(string uid)
        {
                SmartFox sfs = ConnectionManager.Instance.GetSFSClient;

                SFSObject parameters = new SFSObject();
                parameters.PutUtfString("a", uid);

                if (!sfs.IsConnected)
                {
                        ConnectionManager.Instance.Reset();
                        return;
                }
                sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
                sfs.Send(new ExtensionRequest(command + "C", parameters));
        }

        public void GuideReturn()
        {
                // Calls less than 2 seconds after the last accepted one are dropped without
                // touching the timer; e.g. accepted at 10.0, a call at 11.5 is ignored and one at
                // 12.1 goes through. Since the timer starts at 0, calls in the first 2 seconds
                // after startup are dropped too.
                if (Time.realtimeSinceStartup - guideTimer < 2f)
                        return;
                guideTimer = Time.realtimeSinceStartup;

                SmartFox sfs = ConnectionManager.Instance.GetSFSClient;

                if (!sfs.IsConnected)
                {
                        ConnectionManager.Instance.Reset();
                        return;
                }
                sfs.MySelf.Properties["("] = Environment.TickCount & Int32.MaxValue;
                // F is also the letter OnExtensionResponse routes to TeleportToGuide.
                sfs.Send(new ExtensionRequest(command + "F", new SFSObject()));
        }
}
