using UnityEngine;

[ExecuteInEditMode]
public class EnforceAspectRatio : MonoBehaviour 
{
	public float wantedAspectRatio = 4.0f/3.0f;
	
	private void Awake()
	{
		Update();
	}
	
	void Start () 
	{
		Update();
	}
	public void Update ()
	{
		float windowAspect = (float)Screen.width / (float)Screen.height;
		// Ratios are compared truncated to two decimals, e.g. 1.7778 and 1.77 both become 1.77,
		// and count as equal.
		if(((int)(windowAspect * 100))/100f == ((int)(wantedAspectRatio * 100))/100f)
		{
			// aspect ratio is close enough to desired.
			camera.rect = new Rect(0f, 0f, 1f, 1f);
		}
		else if (windowAspect > wantedAspectRatio)
		{
			// Window is too wide. Fill side.
			float offsetX = 1f - (wantedAspectRatio / windowAspect);
			// Pillarbox: for a 16:9 target on a 2.0 window the offset is 1 - 0.889 = 0.111, so the
			// view keeps the middle 88.9%.
			camera.rect = new Rect(offsetX * 0.5f, 0f, 1 - offsetX, 1f);
		}
		else
		{
			// Window is too low. Fill top&bottom.
			float offsetY = 1f -  (windowAspect / wantedAspectRatio);
			camera.rect = new Rect(0,offsetY* 0.5f, 1f, 1 - offsetY);
		}
	}
}
