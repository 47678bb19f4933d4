/*
 * Shows a frame rate averaged over updateInterval seconds in a label, colored red below 10, yellow
 * below 30 and green otherwise, and copies the grid manager's average search time when one exists.
 */
using UnityEngine;

public class JEFPSCounter : MonoBehaviour 
{

    public float updateInterval = 0.5f;
	public UILabel displayText;
	public UILabel averageSearchTime;
	public UILabel memoryUsed;

	private float accum;
	private int frames;
	private float timeleft;
    private int count = 0;

    void Start()
    {
        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Sums per-frame rates scaled by time scale, so the shown value is a mean of frame rates;
        // e.g. one frame at 50 fps and one at 25 fps give 37.5.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            {
                float fps = accum /frames;
                string format = System.String.Format("{0:F2}", fps);
				displayText.text = format;
				if (GridManager.Singleton != null)
				{
					averageSearchTime.text = GridManager.Singleton.averageSearchTime.ToString();
				}
                if (fps < 10)
                    displayText.color = Color.red;
                else if (fps < 30)
                    displayText.color = Color.yellow;
                else
                    displayText.color = Color.green;

            }


            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
