/*
 * Sends named custom events to Unity Analytics. As a Singleton, it is found or created on first
 * use and kept across scenes.
 */
using System.Collections.Generic;
using Rainbow;
using UnityEngine.Analytics;

namespace dortatia
{
    public class AnalyticsManager : Singleton<AnalyticsManager>
    {
        public void logSceneLoadingTime(string scene, float time)
        {
            // Each call sends one event with the scene and its time as parameters.
            Analytics.CustomEvent("Scene Loading Time", new Dictionary<string, object> { { "Scene", scene }, { "Time", time } });
        }

        public void logGameover(Dictionary<string, object> data)
        {
            Analytics.CustomEvent("Game Over", data);
        }
    }
}
