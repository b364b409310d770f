/*
 * Animates letterbox bars for cinematics. The top and bottom sprites are offset from their rest
 * positions by the height of a ProjectilePath built from the bottom bar's size. Opening plays the
 * path forward in about half a second, then resets the bars to rest and disables itself. Close
 * re-enables it and plays the path backward, then destroys the dialog through DialogManager at
 * zero.
 */
using UnityEngine;
using Engine.Utility;

namespace Engine.Dialog
{
	public class CinemaFrame : DialogBase 
	{
		public UISprite top;
		public UISprite bottom;
		
		private Camera _parentCamera;
		private float _animateTime = 0;
		private bool _isClosing = false;
		private ProjectilePath _path;
		private float _animateTimeSpeed = 1;
		
		private float _topStretchSizeY;
		private float _topAnchorPosY;
		private float _bottomStretchSizeY;
		private float _bottomAnchorPosY;
		
		void Start () 
		{
			_topStretchSizeY = top.localSize.y;
			_topAnchorPosY = top.transform.localPosition.y;
			_bottomStretchSizeY = bottom.localSize.y;
			_bottomAnchorPosY = bottom.transform.localPosition.y;
			
			_path = new ProjectilePath(new Vector3(0,_bottomAnchorPosY - _bottomStretchSizeY,0), new Vector3(0,_bottomAnchorPosY + 0,0), _bottomStretchSizeY, 1);
			// Scales time so the whole path takes 0.5 s; a path Time of 2 gives a speed of 4.
			_animateTimeSpeed = _path.Time / 0.5f; // 0.5 seconds is the fade speed
			Update();
		}
		
		void Update ()
		{
			if (!_isClosing)
			{
				_animateTime += Time.deltaTime * _animateTimeSpeed;
			}
			else
			{
				_animateTime -= Time.deltaTime * _animateTimeSpeed;
			}
			// The clamp keeps an overshoot from passing either end of the path.
			_animateTime = Mathf.Clamp(_animateTime, 0, _path.Time);
			
			float currentHeight = _path.ProjectilePosition(_animateTime).y;
			
			// The same height moves the top bar down from its anchor and the bottom bar up from
			// its anchor.
			top.transform.localPosition = Vector3.up * (_topAnchorPosY - currentHeight);
			bottom.transform.localPosition = Vector3.up * (currentHeight + _bottomAnchorPosY);
			
			if (_animateTime >= _path.Time)
			{
				_animateTime = _path.Time;
				// Disabling stops Update until Close enables it again.
				enabled = false;
				top.transform.localPosition = Vector3.up * _topAnchorPosY;
				bottom.transform.localPosition = Vector3.up * _bottomAnchorPosY;
			}
			else if (_animateTime <= 0)
			{
				_Kill();
			}
		}
		
		public override void Close ()
		{
			_isClosing = true;
			// Closing always starts from the end of the path, even if opening had not finished.
			_animateTime = _path.Time;
			enabled = true;
		}
		
		private void _Kill()
		{
			DialogManager.GetInstance().DestroyDialog(this);
		}
	}
}
