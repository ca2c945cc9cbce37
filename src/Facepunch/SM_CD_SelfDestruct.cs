/*
 * Destroys its own GameObject once the frame times summed in Update reach SelfDestructTime; a time
 * of zero or less destroys it on the first Update.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
    public float SelfDestructTime;
    private float _startTimer;

    void OnAwake()
    {
        _startTimer = Time.deltaTime;
    }

    private void Update()
    {
        if (SelfDestructTime - _startTimer <= 0)
        {
            DestroyImmediate(this.gameObject);
        }
        _startTimer += Time.deltaTime;
    }
}
