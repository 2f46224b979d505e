/*
 * Fills the Text component on the same object with the translated string for translationId, on
 * Awake and whenever UpdateText is called.
 */
using UnityEngine;
using UnityEngine.UI;
namespace WelraRia {
    public class TranslationText:MonoBehaviour
    {
        public string translationId;

        private Text text;

        private void Awake()
        {
            this.text = GetComponent<Text>();

            UpdateText();
        }

        public void UpdateText()
        {
            this.text.text = Translation.Instance.GetLanguageString(this.translationId);
        }
    }
}
