using UnityEngine;

namespace dortatia
{
    // One board cell's background square, light or dark in a checker pattern.
    public class Border : MonoBehaviour
    {
        public Sprite[] sprites;

        public void draw(int r, int c, int colorIndex)
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null && sprites != null && colorIndex < sprites.Length)
            {
                spriteRenderer.sprite = sprites[colorIndex];
            }
        }
    }
}
