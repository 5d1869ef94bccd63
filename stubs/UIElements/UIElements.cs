// Stand-in for UnityEngine.UIElements (Unity's UI Toolkit): only the Image element type, which MetaMenuButton declares
// a field of (that file imports UIElements, not UnityEngine.UI); src/ calls nothing on it.
namespace UnityEngine.UIElements
{
    public class VisualElement { }
    public class Image : VisualElement { }
}
