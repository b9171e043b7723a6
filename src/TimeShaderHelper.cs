/*
 * Feeds a sprite's material a running seconds count under "_DTime", restarting from zero whenever
 * the component is enabled.
 */
using UnityEngine;
public class TimeShaderHelper : MonoBehaviour
{
    [SerializeField]
    SpriteRenderer spriteRenderer;
 
    private float time = 0f;
 
    private void OnEnable ()
    {
        this.time = 0f;
    }
 
    void Update()
    {
        this.time += Time.deltaTime;
        this.spriteRenderer.material.SetFloat("_DTime", this.time);
    }
}
