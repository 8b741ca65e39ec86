// Stand-in for Unity's UI package (UnityEngine.UI): the text, image and button components the
// scripts set. Nothing is drawn; the values are kept for whoever reads them.
namespace UnityEngine.UI {
	public class Text : Component { public string text = ""; }
	public class Image : Component { public Color color = Color.white; }
	public class Button : Component { public Image image => GetComponent<Image>(); }
}
