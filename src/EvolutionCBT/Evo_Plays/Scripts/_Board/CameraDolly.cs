/*
 * Moves the camera between two local positions with the mouse wheel: scrolling up zooms in and
 * scrolling down zooms out, each as a 0.5 s DOTween move.
 */
using DG.Tweening;
using UnityEngine;

public class CameraDolly : MonoBehaviour {

	public Transform CameraTransform;
	public Vector3 ZoomOutCoords;
	public Vector3 ZoomInCoords;

	/// <summary>
	/// Set by Zoom and cleared by ZoomComplete, so wheel input is ignored until the current move
	/// finishes.
	/// </summary>
	bool zooming = false;

	Vector3 DestinationCoords;

	public bool ZoomedIn;

	void Start () 
	{
		CameraTransform.localPosition = ZoomOutCoords;
	}

	void Update()
	{
		if(!zooming)
		{
			float scrollwheel = Input.GetAxis("Mouse ScrollWheel");
			if(scrollwheel > 0)
			{
				Zoom(true);
			}
			else if(scrollwheel < 0)
			{
				Zoom(false);
			}
		}
	}

	//Start a zoom
	public void Zoom(bool zoomIn)
	{
		zooming = true;
		if(zoomIn)
		{
			ZoomedIn = true;
			CameraTransform.DOLocalMove(ZoomInCoords, 0.5f).OnComplete(ZoomComplete);
		}
		else
		{
			ZoomedIn = false;
			CameraTransform.DOLocalMove(ZoomOutCoords, 0.5f).OnComplete(ZoomComplete);
		}
	}

	void ZoomComplete()
	{
		zooming = false;
	}
}
