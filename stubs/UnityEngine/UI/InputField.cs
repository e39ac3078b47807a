// Stand-in for the Unity engine (not Unity's code): uGUI InputField's text.
namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        string mText = "";

        /// <summary>
        /// Never null: setting null stores "".
        /// </summary>
        public string text
        {
            get => mText;
            set => mText = value ?? "";
        }
    }
}
