using UnityEngine;

namespace dortatia
{
    // Hides items outside the board's cells: the mask is the cell mesh or a texture of it.
    public class SpriteMask : MonoBehaviour
    {
        public Texture2D texture;
        //
        public Mesh mesh;
        public Sprite sprite;

        public void updateMask()
        {
            var meshFilter = GetComponent<MeshFilter>();
            mesh = meshFilter != null ? meshFilter.mesh : null;
            if (texture != null)
            {
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                var spriteRenderer = GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = sprite;
                }
            }
        }
    }
}
