/*
 * Shows a full-screen map with clickable points of interest and a marker for the local avatar, and
 * sends the avatar to a chosen point. One persistent instance survives scene loads and starts
 * disabled. Toggle flips enabled, which decides whether Unity calls OnGUI, and also switches the
 * joystick and the interactive-menu roll-over. Each frame OnGUI scales the map to the screen and
 * converts the avatar's world position to map pixels. MoveTo lets other code, such as a tour, send
 * the avatar to a point by uid.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapManager : MonoBehaviour
{
	public Texture2D		map;
	public Texture2D		title;
	public Texture2D		icon;
	public GUISkin			skin;

	private List<PointOfInterest>	points;
	private static MapManager       myInstance;
	private Vector3       			lastPosition = Vector3.one * float.MaxValue;	// none yet, so an avatar at the origin gets its marker too
	private float           		widthRatio;
	private float           		heightRatio;
	private Vector2         		avatarPosition;
	private GameObject				joystick;

	private float	ratioX				= 2.1711347f;
	private float	ratioY				= 2.1649027f;	
	
	public void Awake()
	{
		// A later copy destroys its own GameObject, so Instance keeps pointing at the first one.
		if (myInstance == null)
			myInstance = this;
		else {
			Destroy(gameObject);
			return;
		}
	}
	
	public void Start()
	{
		DontDestroyOnLoad(this);
		
		GeneratePointOfInterest();
        enabled = false;
	}

	/// <summary>
	/// Maps world x and z to map pixels with a fixed linear calibration. Height is zeroed so
	/// vertical movement alone reuses the cached result. For example, world z 31.75854 and x
	/// -144.0737 give pixel (290, 629), and each unit of decreasing z moves the marker about 2.17
	/// px right.
	/// </summary>
	private void Triangulation()
	{
		Transform avatarPos = ConnectionManager.Instance.GetAvatarManager.Avatar.transform;
		Vector3 avatarRealPosition = avatarPos.position;
		avatarRealPosition.y = 0;
		
		if (avatarRealPosition == lastPosition) {
			return;
		}
		lastPosition = avatarRealPosition;
		
		avatarPosition = new Vector2( 290+ratioX*(31.75854f-avatarRealPosition.z),
		                              629+ratioY*(-144.0737f-avatarRealPosition.x) );
	}
	
	private void GeneratePointOfInterest()
	{
		points = new List<PointOfInterest>();
		
		points.Add( new PointOfInterest("5097e986bb1aa5.48536755",
		                                "Statue de St Grat",
		                                new Vector2(667,586),
		                                new Vector3(-132.009f,  15.83552f, -104.1679f ),
		                                new Vector3(0,176.3562f,0), MapToolTipType.STGRAT));
		points.Add( new PointOfInterest("5097e94b95bbb0.87215922",
		                                "Porche",
		                                new Vector2(220,259),
		                                new Vector3(21.75237f,  15.83552f, 87.89435f),
		                                new Vector3(0,182.7316f,0), MapToolTipType.PORCHE));
		points.Add( new PointOfInterest("5097e97ddff842.16583893",
		                                "Croix",
		                                new Vector2(160,49),
		                                new Vector3(106.5451f,  15.83552f, 112.5389f),
		                                new Vector3(0,154.5901f,0), MapToolTipType.CROIX));
	}
	
	public static MapManager Instance
	{
		get {
			return myInstance;    
	}   }

	/// <summary>
	/// Closes the map without touching the joystick, unlike Toggle.
	/// </summary>
	public void Reset()
	{
		if (enabled) {
			enabled = false;
			InteractiveMenuManager.Instance.EnableRollOver = true;
		}
	}

	/// <summary>
	/// Opening is refused while an interactive object is active. The joystick is looked up by name
	/// once and then cached.
	/// </summary>
	public void Toggle()
	{
		if (enabled) {
			enabled = false;
			InteractiveMenuManager.Instance.EnableRollOver = true;

			if (joystick == null) {
				joystick = GameObject.Find("Joystick");
			}
			joystick.active = true;
		}                       
		else { 
			if (InteractiveMenuManager.Instance.IsInteractiveObjectEnable()) {
				return;
			}
			enabled = true;
			InteractiveMenuManager.Instance.EnableRollOver = false;

			if (joystick == null) {
				joystick = GameObject.Find("Joystick");
			}
			joystick.active = false;
		}
	}
	
	public void OnGUI()
	{
		GUI.skin = skin;
		GUI.Box(new Rect(0,0,Screen.width,Screen.height),string.Empty,"MapBackground");

		if (GUI.Button(new Rect(Screen.width-138,20,118,34),string.Empty,"CloseMap")) { 
			Toggle();
		}
		GUI.Label(new Rect(20,30,title.width,title.height),title);
		
		// The map's height is the screen height less 140 px, and its width keeps the aspect ratio.
		// On 1280x720 with a 1024x768 texture it is 580 px high, about 773 px wide and starts near
		// x 233. Icons and the marker use the same ratios.
		float height = Screen.height-140;
		float width = height*map.width/map.height;
		Rect position = new Rect ((Screen.width-40-width)*0.5f, 80, width, height);
		
		GUI.DrawTexture(position, map);
		
		widthRatio = width / map.width;
		heightRatio = height / map.height;
		
		float icoHeight = 33 * heightRatio;
		float icoWidth = 33 * widthRatio;

		PointOfInterest dest = null;
		
		foreach(PointOfInterest pt in points) {
			if (GUI.Button(new Rect(position.x + pt.iconPos.x*widthRatio, position.y + pt.iconPos.y*heightRatio, icoWidth, icoHeight ),new GUIContent(string.Empty,pt.tooltip),"Link")) {
				dest = pt;
			}
		}

		// The move runs after the loop, so only one destination is used per frame, and then the
		// map closes.
		if (dest != null) {
			ConnectionManager.Instance.GetAvatarManager.Avatar.GetComponent<AnimateMyAvatar>().LetsGoIdle(dest.worldPos,dest.worldRot);
			Toggle();
		}
		
		Triangulation();

		GUI.Label(new Rect( position.x+(avatarPosition.x*widthRatio-icoWidth*0.5f),
		                    position.y+(avatarPosition.y*heightRatio-icoHeight*0.5f), icoWidth,icoHeight),icon);
	}

	/// <summary>
	/// An unknown uid is silently ignored.
	/// </summary>
	public void MoveTo(string id)
	{
		PointOfInterest dest = points.Find(delegate(PointOfInterest pt) {
			return pt.uid == id;
		});

		if (dest != null) {
            ConnectionManager.Instance.GetAvatarManager.Avatar.GetComponent<AnimateMyAvatar>().LetsGoIdle(dest.worldPos,dest.worldRot);
		}
	}

	public void OnDestroy()
	{
		if (points != null) {
			points.Clear();
		}
	}
}
