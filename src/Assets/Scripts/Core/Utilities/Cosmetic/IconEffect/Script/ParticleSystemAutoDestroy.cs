using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour
{
    private ParticleSystem ps;

    public ParticleSystemAutoDestroy()
    {
    }

    // Use this for initialization
    public void Start()
    {
        this.ps = this.GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    public void Update()
    {
        // Without a ParticleSystem the object is never destroyed; IsAlive also checks child
        // systems.
        if ((bool) this.ps && !this.ps.IsAlive()) UnityEngine.Object.Destroy(this.gameObject);
    }
}
