/*
 * Shows an on-screen frame-rate counter in the object's GUIText. Each frame it adds the
 * instantaneous rate, and every updateInterval seconds it displays the average and colours it red
 * below 10, yellow below 30 and green otherwise. It starts disabled, and enabling or disabling the
 * component shows or clears the text.
 */
using UnityEngine;
using System;

public class HUDFPS : MonoBehaviour
{
    private float accum = 0;
    private int frames = 0;
    private float timeleft;

    public float updateInterval = 0.5f;

    private void Start()
    {
        if (!guiText)
        {
            enabled = false;
            return;
        }
        timeleft = updateInterval;
        // The counter starts hidden even when a GUIText exists.
        enabled = false;
    }

    private void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds a per-frame rate; for example three frames of 0.02 s at timeScale 1 add 50 each and
        // average to 50 FPS, which is shown in green.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0)
        {
            float fps = accum / frames;
            guiText.text = System.String.Format("{0:F2} FPS", fps);

            if (fps < 10)
            {
                guiText.material.color = Color.red;
            }
            else
            {
                if (fps < 30)
                {
                    guiText.material.color = Color.yellow;
                }
                else
                {
                    guiText.material.color = Color.green;
                }
            }

            // Resets the window so each reading covers only the latest interval.
            timeleft = updateInterval;
            accum = 0;
            frames = 0;
        }
    }

    void OnDisable()
    {
        if (!guiText)
            return;
        guiText.text = string.Empty;
        guiText.enabled = false;
    }

    void OnEnable()
    {
        if (!guiText)
            return;
        guiText.enabled = true;
    }
}
