/*
 * Holds a guided tour: its title, its summary, its ordered steps and a cursor on the current step.
 * Steps are fetched from the server on the first Load and parsed when the download completes;
 * later Loads only rewind. Moving between steps cleans the step being left. When autoMove is set,
 * it also sends the avatar to the new step's target through MapManager.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class Boundary
{
	public Vector2 min = Vector2.zero;
	public Vector2 max = Vector2.zero;
}

public class Parcours : System.IDisposable
{
	private int id;
	private int currentStep;
    private List<ParcoursStep> steps;
    private string summary = string.Empty;
    private string title = string.Empty;
    private bool autoMove;

	public Parcours(int p,string t, string s, bool autoMoveTo)
	{
		id      = p;
        title   = t;
        summary = s;
        autoMove = autoMoveTo;
		steps    = new List<ParcoursStep>();
	}
	
	public string  Title
	{
		get {
			return title;
	}	}
	
	public string  Summary
	{
		get {
			return summary;
	}	}
	
	public bool IsReady()
	{
		return steps.Count!=0;
	}
	
	public int Id
	{
		get { 
			return id;
	    }
	}

	/// <summary>
	/// Null until steps have loaded.
	/// </summary>
	public ParcoursStep CurrentStep
	{
		get {
			if (steps.Count == 0) {
				return null;
			}
			return steps[currentStep];
	} 	}


	/// <summary>
	/// The download is asynchronous, so the tour isn't ready right after this call. ParseXML later
	/// sets the cursor and moves the avatar.
	/// </summary>
	public void Load()
	{
		if (steps.Count == 0) {
			BundleManager.Instance.Download(ConnectionManager.adminDir + "get-visit-steps/" +id, ParseXML);
		}
        else {
			currentStep = 0;
			
			if (autoMove) {
                MapManager.Instance.MoveTo(steps[0].TargetUID);
			}
	}	}
	
	public void MoveTo()
	{
        MapManager.Instance.MoveTo(steps[currentStep].TargetUID);
	}
	
	/// <summary>
	/// The cursor wraps around: past the last step it returns to the first, and PreviousStep goes
	/// from the first to the last. The avatar moves only when autoMove is set.
	/// </summary>
	public void NextStep(bool moveTo)
	{
		steps[currentStep].Clean();
	
		if (currentStep >= steps.Count-1) {
			currentStep = 0;
		}
		else {
			currentStep++;
		}
		
		if (autoMove) {
			 MapManager.Instance.MoveTo(steps[currentStep].TargetUID);
	}	}	 
	
	public void PreviousStep(bool moveTo)
	{
		steps[currentStep].Clean();
		
		if (currentStep == 0) {
			currentStep = steps.Count-1;
		}
		else {
			currentStep--;
		}
		
		if (autoMove) {
			 MapManager.Instance.MoveTo(steps[currentStep].TargetUID);
	}	}
	
	public bool IsCurrentStepFirst()
	{
		return currentStep == 0;
	}
	
	public bool IsCurrentStepLast()
	{
		return currentStep == steps.Count-1;
	}

	private void ParseXML(WWW www)
	{		
		try {
			// The reply is read as a stream, and the latest element name decides which field each
			// text node fills. Clearing XmlResolver stops external resources being fetched.
			using (XmlTextReader xmlr = new XmlTextReader(new StringReader(www.text))) {
				xmlr.XmlResolver = null;

				string		targetUid = string.Empty;
				string  	link      = string.Empty;
				string  	audio     = string.Empty;
				string  	name      = string.Empty;
				string 		n         = string.Empty;
				
				if (steps == null) {
					steps = new List<ParcoursStep>();
				}
				
				xmlr.MoveToContent();
				
				while (xmlr.Read()) {
					if (xmlr.NodeType == XmlNodeType.Element) {
						n = xmlr.Name;
					}
					
					else if (xmlr.NodeType == XmlNodeType.Text) {
						switch(n) {
							case "TargetUid": targetUid = xmlr.Value; break;
							case "mp3Url"   : link      = xmlr.Value; break;
							case "audiotext": audio     = xmlr.Value; break;
							case "name"     : name      = xmlr.Value; break;
				}	}	
					
					else if (xmlr.NodeType == XmlNodeType.EndElement) {
						// A step is kept only if it had a TargetUid. The fields are then reset so
						// values don't carry into the next step, and a non-empty mp3Url gets a
						// fixed suffix.
						if(xmlr.Name == "step" && targetUid != string.Empty) {
							if (link == string.Empty) {
								steps.Add(new ParcoursStep(name,targetUid, string.Empty,audio));
							}
							else {
								steps.Add(new ParcoursStep(name,targetUid, link + "&lol=5.mp3",audio));
							}
							
							link      = string.Empty;
							audio     = string.Empty;
							targetUid = string.Empty;
			                name      = string.Empty;
			}	}	}	}	
			
			currentStep = 0;
			// With no usable step, steps[0] throws here when autoMove is set, and the catch only
			// logs it. Steps parsed before a failure stay in the list.
			if (autoMove) {
				 MapManager.Instance.MoveTo(steps[0].TargetUID);
		}	}
		catch (Exception e) {
			Debug.Log("Error with the XML file : " + www.url);
			Debug.Log("Error message : " + e.Message);
		}
	}
	
	public void Clean()
	{
		if (steps.Count > 0) {
			steps[currentStep].Clean();
	}	}
	
	public void Dispose()
	{
		if (steps != null) {
			steps.ForEach( step => {
				step.Dispose();
			});
			steps.Clear();
			steps = null;
		}
		GC.SuppressFinalize(this);
	}
}
