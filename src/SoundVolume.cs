/*
 * Drives a quad meter whose top edge rises with a volume value. Awake caches the mesh arrays and
 * leaves the meter hidden and disabled. Enabling it shows the renderer, ActiveMicro switches
 * between the animated and idle texture offsets, and SetVolume feeds the level that Update writes
 * into the top vertices and UVs while turning toward the camera.
 */
using UnityEngine;

public class SoundVolume : MonoBehaviour {

    private Mesh mesh;
    private float amplitude;
    private float volume;
    private int vertexA, vertexB;
    private Vector2[] uv;
    private Vector3[] vertices;
    private float initA, initB;
    private bool animated;

    // Use this for initialization
    void Awake () {
        mesh = GetComponent<MeshFilter>().mesh;
        vertices = mesh.vertices;
        uv = mesh.uv;
        vertexA = 2;
        vertexB = 3;
        initA = vertices[vertexA].y;
        initB = vertices[vertexB].y;
        // Distance between the two top corners, used as the bar's full travel.
        amplitude = (vertices[vertexA] - vertices[vertexB]).magnitude;
        renderer.material.mainTextureOffset= new Vector2(0.5f, 0.0f);
        animated = false;
        volume = 0.0f;
        renderer.enabled= false;
        this.enabled= false;

    }
	
	// Update is called once per frame
	void Update () {
        if (animated)
        {
            // Volume 0 puts the edge at -amplitude/2 and volume 1 at +amplitude/2. With amplitude
            // 2 and volume 0.25, the edge sits at -0.5.
            vertices[vertexA].y = vertices[vertexB].y = amplitude * volume - amplitude * 0.5f;
            // The UV tracks the volume, so the texture is cropped rather than squashed.
            uv[vertexA].y = uv[vertexB].y = volume;
            mesh.vertices = vertices;
            mesh.uv = uv;
        }
        Camera mainCamera = Camera.main;
        if (mainCamera != null)
        {
            transform.LookAt(mainCamera.transform);
        }
	}

    public void SetVolume(float g)
    {
        volume = g;
    }

    public void ActiveMicro(bool val)
    {
        // Calls are ignored while the component is disabled.
        if (!this.enabled)
            return;

        if (val)
        {
            renderer.material.mainTextureOffset = Vector2.zero;
            animated = true;
        }
        else
        {
            animated = false;
            renderer.material.mainTextureOffset = new Vector2(0.5f, 0.0f);
            vertices[vertexA].y = initA;
            vertices[vertexB].y = initB;
            uv[vertexA].y = uv[vertexB].y = 1.0f;
            mesh = GetComponent<MeshFilter>().mesh;
            mesh.vertices = vertices;
            mesh.uv = uv;
        }
    }

    public void OnEnable()
    {
        animated = false;
        renderer.enabled = true;
        // Showing the meter always restarts it idle, with the corners back at full height.
        renderer.material.mainTextureOffset = new Vector2(0.5f, 0.0f);
        vertices[vertexA].y = initA;
        vertices[vertexB].y = initB;
        uv[vertexA].y = uv[vertexB].y = 1.0f;
        mesh.vertices = vertices;
        mesh.uv = uv;
    }
    public void OnDisable()
    {
        renderer.enabled = false;
    }
}
