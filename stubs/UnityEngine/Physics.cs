// A plain stand-in for the Unity engine: sphere colliders, overlap queries and contact messages,
// with no dynamics (nothing falls or moves by itself), and a hinge joint that keeps its motor.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    /// <summary>Centred on its transform.</summary>
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class Collision
    {
        internal Collision()
        {
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public struct JointMotor
    {
        public float targetVelocity { get; set; }
    }

    /// <summary>Keeps the motor it is given; nothing turns.</summary>
    public class HingeJoint : Component
    {
        public JointMotor motor { get; set; }
    }

    public static class Physics
    {
        private static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => Vector3.Distance(position, c.transform.position) <= radius + c.radius).ToArray();
        }

        private static List<SphereCollider> Colliders()
        {
            return Player.objects.SelectMany(o => o.components.OfType<SphereCollider>()).ToList();
        }

        /// <summary>
        /// After each physics step: a pair that begins to touch, one of them with a Rigidbody, gets
        /// OnTriggerEnter(other) if either is a trigger, else OnCollisionEnter, on both objects.
        /// </summary>
        internal static void Contacts()
        {
            List<SphereCollider> colliders = Colliders();
            var now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    SphereCollider a = colliders[i];
                    SphereCollider b = colliders[j];
                    bool hasBody = a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null;
                    if (!hasBody || Vector3.Distance(a.transform.position, b.transform.position) > a.radius + b.radius)
                    {
                        continue;
                    }
                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                    {
                        continue;
                    }
                    if (a.isTrigger || b.isTrigger)
                    {
                        Player.Send(a.gameObject, "OnTriggerEnter", b);
                        Player.Send(b.gameObject, "OnTriggerEnter", a);
                    }
                    else
                    {
                        Player.Send(a.gameObject, "OnCollisionEnter", new Collision());
                        Player.Send(b.gameObject, "OnCollisionEnter", new Collision());
                    }
                }
            }
            touching = now;
        }

        internal static void Reset()
        {
            touching.Clear();
        }
    }
}
