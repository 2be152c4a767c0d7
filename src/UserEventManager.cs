/*
 * Keeps the session alive and measures latency using two thread-pool timers started in the
 * constructor. A keep-alive request "U.C" goes out only when the "(" send stamp is older than five
 * minutes. A "U.D" ping goes out every five seconds while no earlier ping is unanswered, and the
 * matching reply sets the latency. Incoming "B" also updates the local authorization level.
 */
using System;
using System.Threading;

using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;


public class UserEventManager : IDisposable
{
	private Timer timerStayAlive;
	private Timer timerPing;
    /// <summary>
    /// False while a ping is in flight; only the server's "D" reply sets it back to true, so a lost
    /// reply stops further pings.
    /// </summary>
    private bool pingOK;
    private short pingValue;
    private DateTime pingSendTime;
    private string command = "U.";
	public UserEventManager()
	{
		pingOK = true;
		timerStayAlive = new Timer(StayAlive, null, 0, 60000);
		timerPing = new Timer(PingServer, null, 0, 5000);
	}
	
    /// <summary>
    /// Called by the CustomExtensionManager when a custom SmartFox message is received
    /// </summary>
    /// <param name="cmd">Command name</param>
    /// <param name="param">Command parameters</param>
	public void OnExtensionResponse(string cmd, SFSObject param)
	{
		switch (cmd)
		{
		// PROMOTE BY AN ADMIN
		case "B": SetAutorizationLevel((AuthorizationLevel)param.GetByte("i")); break;
		// PING RESPONSE FROM SERVER
		case "D": SetPing(); break;
		default: break;
		}
	}

	private void SetAutorizationLevel(AuthorizationLevel level)
	{
		ConnectionManager.Instance.GetSFSClient.MySelf.Properties["i"] = level;
	}

	private void SetPing()
	{
		DateTime t = DateTime.Now;
		// Elapsed milliseconds since the ping was sent, capped at 32767: a reply 120 ms after
		// sending gives 120.
		this.pingValue = (short)Math.Min((t - this.pingSendTime).TotalMilliseconds, short.MaxValue);
        this.pingOK = true;
	}

	private static void StayAlive(object unused)
	{
		float timeout = 300000f;
		try
		{
			SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
			User me = sfs.MySelf;
			if (me == null) return;
			// Masking the sign bit keeps stamps non-negative after Environment.TickCount wraps;
			// the Abs below makes a stamp from before the wrap count as long ago.
			int now = Environment.TickCount & int.MaxValue;
            object obj;
			if (me.Properties.TryGetValue("(", out obj))
			{
                if (Mathf.Abs((float)(now - (int)obj)) > timeout)
                {
                    me.Properties["("] = now;
                    sfs.Send(new ExtensionRequest("U.C", new SFSObject()));
				}
            }
			else
			{
                me.Properties["("] = now;
                sfs.Send(new ExtensionRequest("U.C", new SFSObject()));
			}
		}
		catch (Exception)
		{
		}
	}

	private void PingServer(object data)
	{
		if (ConnectionManager.Instance.GetSFSClient.LastJoinedRoom == null) return;
        if (!this.pingOK) return;
        this.pingOK = false;
        this.pingSendTime = DateTime.Now;
		SmartFox sfs = ConnectionManager.Instance.GetSFSClient;
		sfs.MySelf.Properties["("] = Environment.TickCount & int.MaxValue;
		sfs.Send(new ExtensionRequest(command + "D", new SFSObject()));
	}
	
	public short GetPing
	{
		get { return this.pingValue; }
	}

	public void Dispose()
	{
		if (timerStayAlive != null)
		{
			timerStayAlive.Dispose();
			timerStayAlive = null;
		}
		if (timerPing != null)
		{
			timerPing.Dispose();
			timerPing = null;
		}
	}
}
