using UnityEngine;

public class Fade : MonoBehaviour
{
    public float       Duration    = 0.125f;
    public float       TargetAlpha = 1f;
    public CanvasGroup group;

    public float Alpha
    {
        get => group.alpha;
        set => group.alpha = value;
    }

    protected void Awake()
    {
        group = this.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Fades up to full alpha, also after SetAlpha(0) has set the target to zero.
    /// </summary>
    public void In()
    {
        TargetAlpha = 1f;
        enabled = true;
    }

    public void Out()
    {
    }

    public void SetAlpha(float alpha)
    {
        TargetAlpha = alpha;
        Alpha       = alpha;
    }

    private void Update()
    {
        if (Alpha != TargetAlpha)
        {
            // Alpha moves by 1/Duration per second, so the default 0.125 takes 0.125 seconds from
            // 0 to 1.
            Alpha = Mathf.MoveTowards(Alpha, TargetAlpha, Time.deltaTime / Duration);
        }
        else
        {
            // Stops updating at the target; In turns it back on.
            enabled = false;
        }
    }
}
