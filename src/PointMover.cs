/*
 * Moves the object along a list of points with a coroutine, raising speed by acceleration and
 * slowing it within decelerationDistance of each point. StartMovement puts the object on the first
 * point and launches MoveToPoints. MoveToPoints walks currentPointIndex and, at either end, stops,
 * reverses or wraps according to MovementMode, pausing for per-point delays and endDelay. Stop,
 * Pause and Resume work through isMoving and the stored coroutine handle. pointDelays is padded to
 * the length of points so delay lookups line up by index, and gizmos draw the path and the slowing
 * spheres while the object is selected.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// PointMover: Moves a GameObject between a series of points in the scene
/// </summary>

public class PointMover : MonoBehaviour
{
    [Header("Movement Points")]
    public List<Vector3> points = new List<Vector3>();
    public float maxSpeed = 5f;
    public float acceleration = 2f;
    public float decelerationDistance = 1f;

    [Header("Movement Settings")]
    public MovementMode movementMode;
    public bool autoStart = true;
    public float endDelay = 2f;

    [Header("Delay Settings")]
    public float startDelay;
    public List<float> pointDelays = new List<float>();

    [Header("Debug Visualization")]
    public bool showGizmos = true;
    public Color pointColor = Color.cyan;
    public Color lineColor = Color.yellow;
    public Color decelerationColor = Color.red;

    private int currentPointIndex = 0;
    private bool isMoving = false;
    private bool isMovingForward = true;
    private float currentSpeed = 0f;
    private Coroutine movementCoroutine;

    void Start()
    {
        // pointDelays is padded only after this call, but MoveToPoints guards its delay lookup
        // with a count check, so a shorter list only means no wait.
        if (autoStart && points.Count > 1)
        {
            StartMovement();
        }

        // Initialize delays list if it doesn't match points count
        while (pointDelays.Count < points.Count)
        {
            pointDelays.Add(0f);
        }
    }

    public void StartMovement()
    {
        if (points.Count < 2)
        {
            Debug.LogWarning("Need at least 2 points to move");
            return;
        }

        // Each start begins again from points[0] and heads for index 1, wherever a previous run
        // stopped.
        transform.position = points[0];
        currentPointIndex = 1;
        currentSpeed = 0f;
        isMoving = true;
        isMovingForward = true;

        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
        }

        movementCoroutine = StartCoroutine(MoveToPoints());
    }



    IEnumerator MoveToPoints()
    {
        if (startDelay > 0)
        {
            yield return new WaitForSeconds(startDelay);
        }

        while (isMoving)
        {
            Vector3 targetPoint = points[currentPointIndex];
            // The approach ends within 0.01 units, and the snap after the loop removes the
            // leftover gap.
            float distanceToTarget = Vector3.Distance(transform.position, targetPoint);

            // Move to current target point
            while (distanceToTarget > 0.01f)
            {
                distanceToTarget = Vector3.Distance(transform.position, targetPoint);

                // Calculate target speed based on distance
                float targetSpeed = maxSpeed;
                if (distanceToTarget < decelerationDistance)
                {
                    // Example: maxSpeed 5 and decelerationDistance 1 at 0.4 units away give a
                    // target of 2; at 0.1 away it is 0.5, so the target falls linearly toward the
                    // point.
                    targetSpeed = maxSpeed * (distanceToTarget / decelerationDistance);
                }

                // Smoothly adjust current speed
                if (currentSpeed < targetSpeed)
                {
                    // Speed changes by at most acceleration per second: with acceleration 2 and a
                    // 0.02 s frame it rises 0.04 per frame, never past targetSpeed.
                    currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.deltaTime, targetSpeed);
                }
                else if (currentSpeed > targetSpeed)
                {
                    currentSpeed = Mathf.Max(currentSpeed - acceleration * Time.deltaTime, targetSpeed);
                }

                // Move towards target
                transform.position = Vector3.MoveTowards(
                    transform.position,
                    targetPoint,
                    currentSpeed * Time.deltaTime
                );

                // Yielding null resumes on the next frame, so movement advances once per frame
                // scaled by Time.deltaTime.
                yield return null;
            }

            // Snap to position
            transform.position = targetPoint;

            // Wait at current point if delay is set
            if (pointDelays.Count > currentPointIndex && pointDelays[currentPointIndex] > 0)
            {
                // The count check above keeps a short pointDelays list from throwing; a missing or
                // zero entry means no pause.
                yield return new WaitForSeconds(pointDelays[currentPointIndex]);
            }

            // Determine next point
            if (isMovingForward)
            {
                currentPointIndex++;
                // Moving past the last point triggers the end behavior, and endDelay is waited
                // before the mode is applied.
                if (currentPointIndex >= points.Count)
                {
                    if (endDelay > 0) yield return new WaitForSeconds(endDelay);

                    switch (movementMode)
                    {
                        case MovementMode.Once:
                            isMoving = false;
                            // Once: clearing isMoving ends the outer loop, and the index is left
                            // on the last point the object already holds.
                            currentPointIndex = points.Count - 1;
                            break;
                        case MovementMode.PingPong:
                            isMovingForward = false;
                            // PingPong: the last point was just reached, so the next target is the
                            // one before it; with 3 points, index 3 becomes 1.
                            currentPointIndex = points.Count - 2;
                            break;
                        case MovementMode.Loop:
                            // Loop: the next target is point 0, which is the closing segment the
                            // gizmos draw from the last point.
                            currentPointIndex = 0;
                            break;
                    }
                }
            }
            else
            {
                // The backward branch only runs in PingPong mode, since only that mode clears
                // isMovingForward.
                currentPointIndex--;
                if (currentPointIndex < 0)
                {
                    if (endDelay > 0) yield return new WaitForSeconds(endDelay);

                    if (movementMode == MovementMode.PingPong)
                    {
                        isMovingForward = true;
                        // Index 0 was just reached, so the next target is index 1.
                        currentPointIndex = 1;
                    }
                    else if (movementMode == MovementMode.Loop)
                    {
                        currentPointIndex = points.Count - 1;
                    }
                }
            }
        }
    }

    public void StopMovement()
    {
        isMoving = false;
        // Unlike PauseMovement, this also zeroes currentSpeed, so the next run accelerates from
        // rest.
        currentSpeed = 0f;

        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
        }
    }

    public void PauseMovement()
    {
        // Speed and target index are kept, so a later ResumeMovement continues toward the same
        // point.
        isMoving = false;

        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
        }
    }

    public void ResumeMovement()
    {
        if (points.Count < 2) return;

        isMoving = true;
        // The new MoveToPoints waits startDelay again and then reuses the current target index.
        movementCoroutine = StartCoroutine(MoveToPoints());
    }

    void OnDrawGizmosSelected()
    {
        if (!showGizmos || points.Count == 0) return;

        // Draw points
        for (int i = 0; i < points.Count; i++)
        {
            Gizmos.color = pointColor;
            Gizmos.DrawSphere(points[i], 0.1f);
        }
        // Draw lines between points
        Gizmos.color = lineColor;

        // There are Count - 1 segments, each joining consecutive points.
        for (int i = 0; i < points.Count - 1; i++)
        {
            Gizmos.DrawLine(points[i], points[i + 1]);
        }

        // Connect last point to first if looping
        if (movementMode == MovementMode.Loop && points.Count > 1)
        {
            Gizmos.DrawLine(points[points.Count - 1], points[0]);
        }

        Gizmos.color = decelerationColor;
        for (int i = 0; i < points.Count; i++)
        {
            // Each wire sphere shows the radius inside which the object slows toward that point.
            Gizmos.DrawWireSphere(points[i], decelerationDistance);
        }
    }

    // Helper method to add point at current position (for editor/inspector use)
    [ContextMenu("Add Point At Current Position")]
    public void AddPointAtCurrentPosition()
    {
        points.Add(transform.position);
        pointDelays.Add(0f);
    }

    [ContextMenu("Insert Point At Current Position")]
    public void InsertPointAtCurrentPosition()
    {
        if (points.Count > 0)
        {
            // Inserts before the current target index, shifting it and the later points up one,
            // and adds a matching zero delay so pointDelays stays aligned.
            points.Insert(currentPointIndex, transform.position);
            pointDelays.Insert(currentPointIndex, 0f);
        }
        else
        {
            points.Add(transform.position);
            pointDelays.Add(0f);
        }
    }
    
    /// <summary>
    /// Keeps pointDelays exactly as long as points after inspector edits, adding zeros or trimming
    /// from the end.
    /// </summary>
    private void OnValidate()
    {
        while (pointDelays.Count < points.Count)
        {
            pointDelays.Add(0f);
        }

        while (pointDelays.Count > points.Count)
        {
            pointDelays.RemoveAt(pointDelays.Count - 1);
        }
    }
}

/// <summary>
/// Chooses what MoveToPoints does after the last point: stop, reverse along the path, or head back
/// to the first point.
/// </summary>
public enum MovementMode
{
    Once,
    PingPong,
    Loop
}
