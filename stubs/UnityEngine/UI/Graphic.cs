// A plain stand-in for uGUI's Graphic, Text and Image: colour, text and material are kept as state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material defaultMaterial;

        [SerializeField] private Color graphicColor = Color.white;
        [SerializeField] private Material graphicMaterial;

        public virtual Color color
        {
            get => graphicColor;
            set => graphicColor = value;
        }

        // A graphic with no material of its own draws with the one default material all UI shares, as uGUI does.
        public virtual Material material
        {
            get
            {
                if (graphicMaterial != null)
                {
                    return graphicMaterial;
                }
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material(Shader.Find("UI/Default"));
                }
                return defaultMaterial;
            }
            set => graphicMaterial = value;
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string textValue = "";

        public virtual string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }
    }

    public class Image : Graphic
    {
    }
}
