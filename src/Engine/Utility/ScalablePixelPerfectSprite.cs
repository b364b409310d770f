using UnityEngine;

namespace Engine.Utility
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(UIStretch))]
	[RequireComponent(typeof(UIAnchor))]
	public class ScalablePixelPerfectSprite : MonoBehaviour
	{
		/// <summary>
		/// x, y, width and height are given in pixels of this simulated screen.
		/// </summary>
		public int simScreenWidth = 256;	// EDIT THIS FOR A DIFFERENT SCREEN SIZE
		public int simScreenHeight = 256;
		
		public int x;
		public int y;
		public int width;
		public int height;
		
		private UIStretch _stretch;
		private UIAnchor _anchor;
		private UISprite _sprite;

		void Awake()
		{
			_stretch = GetComponent<UIStretch>();
			_anchor = GetComponent<UIAnchor>();
			_sprite = GetComponent<UISprite>();
			_stretch.style = UIStretch.Style.Both;
		}
		
		/// <summary>
		/// Horizontal values are divided by the aspect ratio. On a 256 simulated width with a
		/// 1920x1080 screen, a width of 64 gives 0.25/1.78, about 0.14.
		/// </summary>
		void LateUpdate()
		{
			float aspect = (float)Screen.width / (float)Screen.height;
			
			Vector2 relativeSize = new Vector2((float)width / (float)simScreenWidth / aspect,
												(float)height / (float)simScreenHeight);
			_stretch.relativeSize = relativeSize;
			Vector2 relativeOffset = new Vector2((float)x / (float)simScreenWidth / aspect,
													(float)y / (float)simScreenHeight);
			_anchor.relativeOffset = relativeOffset;

			// --- This is no longer needed during run time -- Destroy this compenent since it is no longer needed
			if(Application.isPlaying)
			{
				Destroy(this);
			}
		}
	}
}
