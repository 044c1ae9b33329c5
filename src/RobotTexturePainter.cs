/*
 * Stamps a round mark onto a CPU-side texture at the robot's floor position every frame while
 * painting is on, then copies that texture into a render texture. PaintAtRobotPosition maps the
 * robot's x and z through WorldToTextureCoordinates, and PaintAtPosition sets the pixels within
 * brushRadius. UpdateRenderTexture then blits the result into targetTexture. Marks build up across
 * frames until ClearPainting resets every pixel to transparent.
 */
using UnityEngine;

public class RobotTexturePainter : MonoBehaviour
{
    [Header("Render Texture Settings")]
    public RenderTexture targetTexture;
    private Texture2D paintTexture;

    [Header("Robot Reference")]
    public GameObject robot;

    [Header("Painting Settings")]
    public float brushRadius = 20f;
    public Color paintColor = Color.red;
    /// <summary>
    /// This field hides the component's own enabled property, so setting it through a
    /// RobotTexturePainter reference toggles painting while Update keeps running.
    /// </summary>
    public bool enabled = true;

    void Start()
    {
        InitializeTexture();
    }

    void InitializeTexture()
    {
        if (targetTexture == null)
        {
            Debug.LogError("Target Render Texture is not assigned!");
            return;
        }

        paintTexture = new Texture2D(
            targetTexture.width,
            targetTexture.height,
            TextureFormat.RGBA32,
            false);

        ClearTexture();
    }

    void ClearTexture()
    {
        // Every pixel is set to transparent, and Apply uploads them before the copy to the render
        // texture.
        Color[] clearPixels = new Color[targetTexture.width * targetTexture.height];
        for (int i = 0; i < clearPixels.Length; i++)
        {
            clearPixels[i] = Color.clear;
        }
        paintTexture.SetPixels(clearPixels);
        paintTexture.Apply();

        UpdateRenderTexture();
    }

    public void PaintAtRobotPosition()
    {
        if (paintTexture == null)
        {
            // Lets painting be called before Start has created the texture.
            InitializeTexture();
        }

        if (robot == null)
        {
            Debug.LogError("Robot GameObject is not assigned!");
            return;
        }

        Vector3 robotPos = robot.transform.position;
        // Only x and z are used, so the robot's height has no effect.
        Vector2 paintPos = WorldToTextureCoordinates(new Vector2(robotPos.x+.2f, robotPos.z+.2f));//+.2 adjusts it to bottom left coordinates

        PaintAtPosition(paintPos);
    }

    Vector2 WorldToTextureCoordinates(Vector2 worldPos)
    {
        // Example: with a 720-pixel texture, world x 1.8 maps to 1.8 / 3.6 * 720 = 360; results
        // are clamped to 0..width, so positions outside 0..3.6 stick to an edge.
        return new Vector2(
            Mathf.Clamp(worldPos.x / 3.6f * targetTexture.width, 0, targetTexture.width),
            Mathf.Clamp(worldPos.y / 3.6f * targetTexture.height, 0, targetTexture.height)
        );
    }

    void PaintAtPosition(Vector2 position)
    {
        int centerX = Mathf.RoundToInt(position.x);
        int centerY = Mathf.RoundToInt(position.y);
        int radius = Mathf.RoundToInt(brushRadius);

        // Scans the square around the center and keeps only pixels that lie on the texture and
        // within brushRadius.
        for (int y = centerY - radius; y <= centerY + radius; y++)
        {
            for (int x = centerX - radius; x <= centerX + radius; x++)
            {
                if (x >= 0 && x < targetTexture.width && y >= 0 && y < targetTexture.height)
                {
                    if (Vector2.Distance(new Vector2(x, y), position) <= brushRadius)
                    {
                        Color paint = paintColor;
                        paint.a = 1f;

                        // Blend with existing paint
                        Color existing = paintTexture.GetPixel(x, y);
                        float finalAlpha = Mathf.Max(existing.a, paint.a);
                        // Because paint alpha is forced to 1, the lerp yields the paint color
                        // itself and the final alpha is 1, so each covered pixel becomes opaque
                        // paintColor.
                        Color blended = Color.Lerp(existing, paint, paint.a);
                        blended.a = finalAlpha;

                        paintTexture.SetPixel(x, y, blended);
                    }
                }
            }
        }

        // One Apply per stamp uploads all the changed pixels at once.
        paintTexture.Apply();
        UpdateRenderTexture();
    }

    void UpdateRenderTexture()
    {
        // The temporary texture is cleared, filled from paintTexture, copied into targetTexture,
        // then released.
        RenderTexture temp = RenderTexture.GetTemporary(
            targetTexture.width,
            targetTexture.height,
            0,
            RenderTextureFormat.ARGB32);

        RenderTexture.active = temp;
        GL.Clear(false, true, Color.clear);

        Graphics.Blit(paintTexture, temp);
        Graphics.Blit(temp, targetTexture);

        RenderTexture.ReleaseTemporary(temp);
        RenderTexture.active = null;
    }

    void Update()
    {
        if (robot != null && enabled == true)
        {
            PaintAtRobotPosition();
        }
    }

    public void SetBrushRadius(float radius)
    {
        brushRadius = radius;
    }

    public void SetPaintColor(Color color)
    {
        paintColor = color;
    }

    public void ClearPainting()
    {
        ClearTexture();
    }
}
