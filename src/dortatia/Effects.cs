/*
 * Each class gives its effect's flight time as distance over a fixed speed: 15, 20 or 30 units per
 * second.
 */
using UnityEngine;

namespace dortatia
{
    // The flying effects; their speed (units/s) gives Board its flight times.
    public class Rocket : MonoBehaviour
    {
        public static float getEstimateTime(Vector2 from, Vector2 to)
        {
            // For example, 6 units apart gives 6 / 15 = 0.4 s.
            return Vector2.Distance(from, to) / 15f;
        }
    }

    public class SpecialColor : MonoBehaviour
    {
        public static float getEstimateTime(Vector2 from, Vector2 to)
        {
            return Vector2.Distance(from, to) / 20f;
        }
    }

    public class LightningBolt : MonoBehaviour
    {
        public static float getEstimateTime(Vector2 from, Vector2 to)
        {
            return Vector2.Distance(from, to) / 30f;
        }
    }
}
