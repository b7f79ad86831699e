/*
 * Keeps fixed pools of 16 tracer line renderers and 32 point lights, created in Start, which also
 * sets the static instance that the static Draw and Light methods use. Each request takes the
 * first disabled slot and stores its colour and lifetime; when every slot is busy, the request is
 * dropped. LateUpdate counts each active slot down, fades it linearly and disables it once its
 * time runs out.
 */
using UnityEngine;

public class BulletTracers : MonoBehaviour
{
    private const int maxTraces = 16;
    private const int maxLights = 32;

    public GameObject tracePrefab;
    public GameObject lightPrefab;

    static private BulletTracers instance;

    /// <summary>
    /// Parallel arrays indexed by slot, holding each light's base colour, remaining time and total
    /// lifetime.
    /// </summary>
    Light[] lights = new Light[maxLights];
    Color[] lightColors = new Color[maxLights];
    float[] lightTimes = new float[maxLights];
    float[] lightLifetimes = new float[maxLights];

    LineRenderer[] traces = new LineRenderer[maxTraces];
    Color[] traceColors = new Color[maxTraces];
    float[] traceTimes = new float[maxTraces];
    float[] traceLifetimes = new float[maxTraces];

    static readonly Color defaultColor = new Color(1f, 0.9f, 0.8f);
    
    void Start()
    {
        for (int i = 0; i < maxTraces; i++)
        {
            traces[i] = Instantiate<GameObject>(tracePrefab).GetComponent<LineRenderer>();
            GameObject lightObject = Instantiate<GameObject>(lightPrefab);
            // Two lights per loop iteration fill all 32 light slots, since maxLights is twice
            // maxTraces.
            lights[i * 2] = lightObject.GetComponent<Light>();
            lightObject.GetComponent<Light>().enabled = false;
            lightObject = Instantiate<GameObject>(lightPrefab);
            lightObject.GetComponent<Light>().enabled = false;
            lights[i * 2 + 1] = lightObject.GetComponent<Light>();
        }
        instance = this;
    }

    void LateUpdate()
    {
        for (int i = 0; i < maxTraces; i++)
        {
            LineRenderer trace = traces[i];
            if (trace.enabled)
            {
                traceTimes[i] -= Time.deltaTime;
                if (traceTimes[i] < 0f)
                    trace.enabled = false;
                else
                {
                    Color color = traceColors[i];
                    // Alpha is remaining time over total lifetime, so a trace fades from 1 to 0
                    // over its lifetime.
                    Color newColor = new Color(color.r, color.g, color.b, traceTimes[i] / traceLifetimes[i]);
                    trace.SetColors(newColor, newColor);
                }
            }   
        }
        
        for (int i = 0; i < maxLights; i++)
        {
            Light light = lights[i];
            if (light.enabled)
            {
                lightTimes[i] -= Time.deltaTime;
                if (lightTimes[i] < 0f)
                    light.enabled = false;
                else
                {
                    float life = lightTimes[i] / lightLifetimes[i];
                    Color color0 = lightColors[i];
                    // Lights fade by scaling RGB by the same fraction instead of by alpha.
                    light.color = new Color(color0.r * life, color0.g * life, color0.b * life);
                }
            }
        }
    }

    public static void Draw(
        Vector3 start, Vector3 stop, float bulletLength = 24f, float lifetime = 0.05f, Color color = default(Color))
    {
        BulletTracers mgr = instance;
        for (int i = 0; i < maxTraces; i++)
        {
            LineRenderer tracer = mgr.traces[i];
            if (!tracer.enabled)
            {
                tracer.enabled = true;
                Vector3 difference = stop - start;
                // A default-valued colour has alpha 0, so any colour with zero alpha is replaced
                // by defaultColor.
                if (color.a == 0f) color = defaultColor;
                tracer.SetColors(color, color);
                // bulletFrac is the share of the path the streak covers, capped at 1, and posFrac
                // is where the streak starts. Over 100 units with length 24, bulletFrac is 0.24
                // and the streak starts between 24% and 76% of the path. At 40 units both bounds
                // are 0.4, so it spans 40% to 100%. At 10 units the whole path is drawn.
                float bulletFrac = Mathf.Min(bulletLength / difference.magnitude, 1f);
                float posFrac = Random.Range(Mathf.Min(bulletFrac, 1f - bulletFrac), 1f -bulletFrac);
                tracer.SetPosition(0, start + difference * posFrac);
                tracer.SetPosition(1, start + difference * (posFrac + bulletFrac));
                mgr.traceColors[i] = color;
                mgr.traceTimes[i] = mgr.traceLifetimes[i] = lifetime;
                break;
            }
        }
    }

    public static void Light(Vector3 pos, float lifetime = 0.1f, Color color = default(Color), int priority = 0)
    {
        BulletTracers mgr = instance;
        for (int i = 0; i < maxLights; i++)
        {
            Light lightObject = mgr.lights[i];
            if (!lightObject.enabled)
            {
                lightObject.transform.position = pos;
                lightObject.enabled = true;
                if (color.a == 0f) color = defaultColor;
                mgr.lightColors[i] = lightObject.color = color;
                mgr.lightTimes[i] = mgr.lightLifetimes[i] = lifetime;
                break;
            }
        }
    }
}
