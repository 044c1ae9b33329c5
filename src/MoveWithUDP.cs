/*
 * Drives this object's motion from speeds received by a UDPPacketCapture on the same GameObject.
 * In each physics step, the received linear speed is rotated from the body frame into the world
 * frame using the object's yaw. Three PID controllers then nudge the current X, Y and rotation
 * speeds toward those targets, and the object is moved and turned by the current speeds. The PID
 * state and current speeds persist between steps, so motion ramps up rather than jumping.
 */
using UnityEngine;
using System.Net.Sockets;

public class MoveWithUDP : MonoBehaviour
{
    private UDPPacketCapture udpPacketCapture;
    private PIDController pidX;
    private PIDController pidY;
    private PIDController pidR;

    private float currentSpeedX = 0f;
    private float currentSpeedY = 0f;
    private float currentSpeedR = 0f;

    void Start()
    {
        pidX = new PIDController(2.4f, 0.0f, 0.4f);
        pidY = new PIDController(2.4f, 0.0f, 0.4f);
        pidR = new PIDController(1.4f, 0.0f, 0.5f);
        // Получаем ссылку на компонент UDPPacketCapture
        udpPacketCapture = GetComponent<UDPPacketCapture>();
        if (udpPacketCapture == null)
        {
            Debug.LogError("UDPPacketCapture component not found in the scene.");
        }
    }

    void FixedUpdate()
    {
        if (udpPacketCapture != null)
        {
            float local_speed_x = udpPacketCapture.SpeedX;
            float local_speed_y = udpPacketCapture.SpeedY;
            // Received rotation speed is in radians per second; this turns it into degrees with
            // the opposite sign, so 1 rad/s becomes about -57.3 deg/s.
            float local_speed_r = -udpPacketCapture.SpeedR * 180f / Mathf.PI;

            // Получаем угол поворота (в градусах)
            double fi = -transform.eulerAngles.y - 90.0f;
            // Нормализуем угол к диапазону [-180, 180]
            if (fi < -180.0)
                fi += 360.0f;
            if (fi > 180.0)
                fi -= 360.0f;
            // Переводим угол в радианы
            fi = (System.Math.PI / 180.0) * fi;
            // Выполняем поворот вектора (local_speed_x, local_speed_y) на угол fi:
            // x' = x * cos(fi) + y * sin(fi)
            // y' = -x * sin(fi) + y * cos(fi)
            float global_speed_x = local_speed_x * (float)System.Math.Cos(fi) + local_speed_y * (float)System.Math.Sin(fi);
            // Example: at a yaw of 0, fi is -90 degrees, so cos is 0 and sin is -1, giving
            // global_speed_x = -local_speed_y and global_speed_y = local_speed_x.
            float global_speed_y = -local_speed_x * (float)System.Math.Sin(fi) + local_speed_y * (float)System.Math.Cos(fi);

            float correctionX = pidX.Update(global_speed_x, currentSpeedX, Time.fixedDeltaTime);
            float correctionY = pidY.Update(global_speed_y, currentSpeedY, Time.fixedDeltaTime);
            float correctionR = pidR.Update(local_speed_r, currentSpeedR, Time.fixedDeltaTime);
            // Controller output acts as an acceleration: speed changes by output times the step,
            // so an output of 22.4 over a 0.02 s step adds about 0.45.
            currentSpeedX += correctionX * Time.fixedDeltaTime;
            currentSpeedY += correctionY * Time.fixedDeltaTime;
            currentSpeedR += correctionR * Time.fixedDeltaTime;

            transform.Translate(Vector3.up * currentSpeedX * Time.fixedDeltaTime);
            transform.Translate(Vector3.right * currentSpeedY * Time.fixedDeltaTime);
            transform.Rotate(Vector3.forward * currentSpeedR * Time.fixedDeltaTime);
        }
    }
}


public class PIDController
{
    public float Kp { get; set; }
    public float Ki { get; set; }
    public float Kd { get; set; }
    private float integral;
    private float previousError;

    public PIDController(float kp, float ki, float kd)
    {
        Kp = kp;
        Ki = ki;
        Kd = kd;
        integral = 0;
        previousError = 0;
    }

    /// <summary>
    /// deltaTime must be positive because the derivative divides by it. The first call compares
    /// against a previous error of zero, so with target 1, current 0, dt 0.02, Kp 2.4 and Kd 0.4
    /// the result is 2.4 + 0.4·50 = 22.4.
    /// </summary>
    public float Update(float target, float current, float deltaTime)
    {
        float error = target - current;
        integral += error * deltaTime;
        float derivative = (error - previousError) / deltaTime;
        previousError = error;
        return Kp * error + Ki * integral + Kd * derivative;
    }
}
