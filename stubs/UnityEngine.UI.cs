// Stand-in for Unity's UI package (not rebuilt): the text and the slider value that the scripts set.
namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}

	public class Slider : Component {
		public float value;
	}
}
