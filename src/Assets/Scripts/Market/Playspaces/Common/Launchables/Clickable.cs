/*
 * On mouse release, moves the effect to the cursor's world position and spawns a copy of it there.
 */
using UnityEngine;

public class Clickable : MonoBehaviour
{
    public ParticleSystem FX;
	private Transform _fxTransform;

    private void Awake()
    {
        _fxTransform = FX.transform;
    }

    public void OnMouseUp()
	{
		Vector3 mousePos = Input.mousePosition;
		// The depth is the camera's negated local z minus 0.5. For example, a camera at local z
		// -10 gives a depth of 9.5.
		Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, -Camera.main.transform.localPosition.z - 0.5f));

		_fxTransform.position = worldPos;
        Instantiate(_fxTransform, worldPos, Quaternion.identity);
    }
}
