/*
 * Shows a debug overlay with frame rate and managed memory. The overlay is one lazily created
 * instance placed under the UI root and raised above the topmost popup when shown. Every half
 * second Update averages the frame rate, reads the managed heap size in megabytes, tracks its
 * peak, and colors both labels by threshold.
 */
using UnityEngine;
using System.Diagnostics;
using System.Runtime;

public class DebugPanel : MonoBehaviour
{
	/// <summary>
	/// Single shared instance; Init creates it once and Hide does nothing until it exists.
	/// </summary>
	public static DebugPanel instance;

    public UILabel FPSLabel;
    public UILabel MemoryLabel;

    private float accum = 0;
    private int frames = 0;
    /// <summary>
    /// Starts at 0, so the first Update already refreshes the labels from a single frame's sample.
    /// </summary>
    private float timeleft;
    private long peakMem = 0;
    
	private bool enabled = true;
	private float updateInterval = 0.5f;

	public static void Init()
    {
		if (DebugPanel.instance == null)
        {
            GameObject prefab = ServiceLocator.ResourceCache.FetchPrefabFromDisk("DebugPanel");
			DebugPanel.instance = prefab.GetComponent<DebugPanel>();
            ServiceLocator.UIManager.UIRoot.AddChild(prefab);
            prefab.transform.localScale = Vector3.one;
        }
    }

	public static void Show()
    {
		DebugPanel.Init();
		DebugPanel.instance.gameObject.SetActive(true);

        PopupBehavior topmostPopup = ServiceLocator.UIManager.CurrentPopup;
        if (topmostPopup != null)
        {
            // Puts the panel five depth units above the topmost popup; AdjustDepth takes a delta,
            // hence the subtraction of the panel's current depth.
            int targetDepth = (int)(topmostPopup.Depth + 5);
			NGUITools.AdjustDepth(DebugPanel.instance.gameObject, targetDepth - DebugPanel.instance.GetComponent<UIPanel>().depth);
        }
	}

	public static void Hide()
    {
		if (DebugPanel.instance == null)
        {
            return;
        }
		DebugPanel.instance.gameObject.SetActive(false);
	}

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds each frame's instantaneous rate scaled by timeScale; dividing by the frame count
        // gives the interval average.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display one fractional digit (F1 format)
            float fps = accum / frames;
            string format = string.Format("{0:F1}", fps);
            this.FPSLabel.text = format + " fps";

            if (fps < 10)
            {
                this.FPSLabel.color = Color.red;
            }
            else if (fps < 30)
            {
                this.FPSLabel.color = Color.yellow;
            }
            else
            {
                this.FPSLabel.color = Color.white;
            }

            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;

            Process currProcess = Process.GetCurrentProcess();
            // Integer division by 1048576 converts bytes to whole MiB, so 314572800 bytes reads as
            // 300.
            long mem = System.GC.GetTotalMemory(false) / 1048576;
            if (mem > peakMem)
            {
                peakMem = mem;
            }

            format = string.Format("{0:F1}", mem) + "m/" + string.Format("{0:F1}", peakMem) + "m";
            this.MemoryLabel.text = format;

            // Red above 300 MiB, yellow above 200 MiB, white otherwise.
            if (mem > 300)
            {
                this.MemoryLabel.color = Color.red;
            }
            else if (mem > 200)
            {
                this.MemoryLabel.color = Color.yellow;
            }
            else
            {
                this.MemoryLabel.color = Color.white;
            }
        }
    }
}
