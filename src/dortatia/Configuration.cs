using UnityEngine;

namespace dortatia
{
    // Board-wide settings of the Gameplay scene.
    public class Configuration : MonoBehaviour
    {
        public static Configuration Instance = null;

        public int maxRows = 9, maxCols = 9;
        // Hidden item prefabs, index hiddenType - 1 (each needs a SpriteRenderer).
        public GameObject[] hiddenItems;

        void Awake()
        {
            Instance = this;
        }
    }
}
