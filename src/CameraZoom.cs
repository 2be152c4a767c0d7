/*
 * Provides a second camera that orbits a named zoom point while the main camera is switched off.
 * Start indexes every object tagged ZoomPoint by name, registers with InteractiveMenuManager, and
 * leaves this component, its Camera and its AudioListener disabled. SetTarget loads limits from
 * the point's ValueCam, swaps cameras and enters ZOOM_IN. LateUpdate then snaps to the target once
 * and stays in LOOKING, applying pinch zoom and one-finger orbit each frame, until Reset requests
 * ZOOM_OUT, which hands control back to the main camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraZoom : MonoBehaviour
{
        public int zoomRate = 40;

        public float xSpeed = 200f;
        public float ySpeed = 200f;

        private enum CameraState { NOTHING, ZOOM_IN, LOOKING, ZOOM_OUT }

        private CameraState state = CameraState.NOTHING;
        private Transform target;
        private Dictionary<string, ValueCam> zoomPoints;

        /// <summary>
        /// Orbit radius from the target, clamped in every Looking frame to the range minDistance to
        /// maxDistance.
        /// </summary>
        private float desiredDistance;
        private float minDistance;
        private float maxDistance;
        /// <summary>
        /// Upper pitch bound on the wrapped 0 to 360 euler scale; pitches between 80 and MaxDeg are
        /// refused.
        /// </summary>
        private float MaxDeg;
        /// <summary>
        /// Kept between frames, so the orbit angle holds while no finger moves.
        /// </summary>
        private Quaternion currentRotation;

        private CameraAlvilorQuiRessembleARien mainCamera;
        private AudioListener listener;
        private Joystick joystick;

        public CameraZoom()
        {
        }

        public void Start()
        {
                mainCamera = Camera.main.GetComponent<CameraAlvilorQuiRessembleARien>();
                GameObject[] zps = GameObject.FindGameObjectsWithTag("ZoomPoint");
                zoomPoints = new Dictionary<string, ValueCam>();
                // Keys are object names, so two zoom points with the same name make Add throw.
                foreach (GameObject g in zps)
                        zoomPoints.Add(g.name, g.GetComponent<ValueCam>());

                InteractiveMenuManager.Instance.SetZoomCamera(this);
                state = CameraState.NOTHING;
                tag = "Camera";
                enabled = false;
                camera.enabled = false;

                listener = GetComponent<AudioListener>();
                listener.enabled = false;

                joystick = GameObject.Find("Joystick").GetComponent<Joystick>();
        }

        public void LateUpdate()
        {
                switch (state)
                {
                        case CameraState.ZOOM_IN:
                                ZoomIn();
                                break;
                        case CameraState.ZOOM_OUT:
                                ZoomOut();
                                break;
                        case CameraState.LOOKING:
                                Looking();
                                break;
                }
        }

        private void ZoomOut()
        {
                state = CameraState.NOTHING;
                mainCamera.enabled = true;
                listener.enabled = false;
                camera.enabled = false;
                enabled = false;
        }

        private void ZoomIn()
        {
                // ZOOM_IN lasts one frame: it copies the target's pose, and Looking places the
                // camera from the next frame on.
                transform.position = target.position;
                transform.rotation = target.rotation;
                state = CameraState.LOOKING;
        }


        private void Looking()
        {
                if (!MapManager.Instance.enabled && Input.touchCount == 2)
                {
                        // Pinch counts only with the map closed and the joystick exactly centred.
                        if (joystick.position.x == 0)
                        {
                                if (joystick.position.y == 0)
                                {
                                        // d1 is the current finger separation and d2 the one a
                                        // frame earlier; spreading the fingers raises the
                                        // distance. E.g. 10 px more spread, zoomRate 40, deltaTime
                                        // 0.02, distance 5: 10*0.01*0.02*40*5 = 0.4, so 5 becomes
                                        // 5.4 before the clamp.
                                        Vector2 d1 = (Input.GetTouch(0).position - Input.GetTouch(1).position);
                                        Vector2 d2 = ((Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition));
                                        desiredDistance += ((d1.magnitude - d2.magnitude) * 0.01f) * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);
                                }
                        }
                }

                desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);
                transform.position = target.position;
                if (!MapManager.Instance.enabled && Input.touchCount == 1)
                {
                        if (Input.GetTouch(0).phase == TouchPhase.Moved)
                        {
                                Touch touch = Input.GetTouch(0);

                                // Flips y from touch coordinates (origin bottom left) to GUI
                                // coordinates (origin top left); the ChatManager and
                                // ParcoursManager tests use v, the other two the raw position.
                                Vector2 v = new Vector2(touch.position.x, Screen.height - touch.position.y);

                                float x, y;
                                if (ChatManager.Instance == null
                                    || (!ChatManager.Instance.IsPositionInsideTheWindow(v)
                                    && !InteractiveObject.IsPositionInsideTheWindow(touch.position)
                                    && !ParcoursManager.Instance.IsPositionInsideTheWindow(v)
                                    && !InteractiveMenuManager.Instance.IsPositionInsideTheWindow(touch.position)))
                                {
                                        x = touch.deltaPosition.x * xSpeed * 0.01f;
                                        y = touch.deltaPosition.y * ySpeed * 0.01f;
                                }
                                else
                                {
                                        // A drag over any of these windows still rebuilds
                                        // currentRotation, but from the current angles, so the
                                        // view does not turn.
                                        x = 0f;
                                        y = 0f;
                                }

                                Vector3 euler = transform.eulerAngles;
                                float xAngle = euler.x - y;
                                // Angles in the band between 80 and MaxDeg snap to whichever bound
                                // the current pitch is closer to. With MaxDeg 340, pitch 79 and a
                                // drag giving 82, |79-340| = 261 > |79-80| = 1, so it becomes 80.
                                // If MaxDeg is 80 or less, no angle falls in the band.
                                if (xAngle < MaxDeg && xAngle > 80f)
                                {
                                        if (Mathf.Abs(euler.x - MaxDeg) > Mathf.Abs(euler.x - 80f))
                                                xAngle = 80f;
                                        else
                                                xAngle = MaxDeg;
                                }
                                currentRotation = Quaternion.Euler(xAngle, (x + euler.y), 0);
                        }
                }

                // Starts from the target, backs off along currentRotation by desiredDistance, then
                // faces the target.
                transform.position -= currentRotation * Vector3.forward * desiredDistance;
                transform.LookAt(target);
        }

        /// <summary>
        /// Returns the zoom point's object, or null with nothing changed when the name is unknown.
        /// </summary>
        public GameObject SetTarget(string targetName)
        {
                ValueCam value;
                if (zoomPoints.TryGetValue(targetName, out value))
                {
                        desiredDistance = value.desiredDistance;
                        minDistance = value.minDistance;
                        maxDistance = value.maxDistance;
                        MaxDeg = value.MaxDeg;

                        target = value.gameObject.transform;

                        transform.position = mainCamera.transform.position;
                        // The next LateUpdate snaps to the target, and Looking then places the
                        // camera from these starting angles.
                        currentRotation = Quaternion.Euler(value.startingXDeg, value.startingYDeg, 0);
                        transform.position = currentRotation * Vector3.forward * desiredDistance;
                        transform.LookAt(target);

                        // The listener is on only while this camera is in use; ZoomOut reverses
                        // these four switches.
                        mainCamera.enabled = false;
                        listener.enabled = true;
                        camera.enabled = true;
                        enabled = true;

                        state = CameraState.ZOOM_IN;
                        return value.gameObject;
                }
                return null;
        }


        /// <summary>
        /// Only requests the exit; ZoomOut runs in the next LateUpdate, which happens only while
        /// the component is enabled.
        /// </summary>
        public void Reset()
        {
                state = CameraState.ZOOM_OUT;
        }
}
