using System.Collections.Generic;
using UnityEngine;

namespace dortatia
{
    // Steps through a level's tutorial (step count and swipe steps from its file). step 1 shows
    // steps[0]. Board's LockSwipe admits the scripted swipe of a swipe step; other steps move on
    // with the "Tutorial" button.
    public class TutorialController : MonoBehaviour
    {
        public static TutorialController Instance = null;

        public bool showingTutorial;
        public int step;
        public GameObject current;
        public List<GameObject> steps = new List<GameObject>();

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            foreach (var s in steps)
                if (s) s.SetActive(false);
            LevelLoader loader = LevelLoader.Instance;
            if (!loader.loaded) loader.load();
            step = 0;
            showingTutorial = loader.tutorialSteps > 0;
            Show();
        }

        // Next step; past the last one the tutorial ends. Nothing when no tutorial runs.
        public void Show()
        {
            if (!showingTutorial)
                return;
            if (current) current.SetActive(false);
            step++;
            if (step > LevelLoader.Instance.tutorialSteps)
            {
                SelfDisactive();
                return;
            }
            current = step <= steps.Count ? steps[step - 1] : null;
            if (current) current.SetActive(true);
        }

        public void SelfDisactive()
        {
            if (current) current.SetActive(false);
            current = null;
            showingTutorial = false;
        }

        // The "Tutorial" button: a step without a scripted swipe moves on.
        public void TutorialButtonOnClick()
        {
            if (showingTutorial && !LevelLoader.Instance.isSwipeStep(step))
                Show();
        }
    }
}
