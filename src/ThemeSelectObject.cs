/*
 * Provides serializable holders with one value per theme, where result picks the entry for the
 * current theme index. The generic base is specialised for GameObject arrays, bools and strings.
 */
using UnityEngine;

public class ThemeSelectObject : MonoBehaviour
{
    public class ThemeObjectSelector<T>
    {
        [Header("Brakes")]
        public T dustyCanyon;
        public T magicFields;
        public T apocalypseDown;
        public T spookyFields;
        public T chinaTheme;
        public T japanTheme;
        public T noirTheme;
        [Header("Rider")]
        public T nevada;
        public T sinCityTheme;
        [Header("Common")]
        public T failyFields;
        public T frostySteeps;
        public T xmas;
        private T[] _objects;

        protected T[] objects
        {
            get
            {
                // The array is built once, on first access. Later reassignments of the fields are
                // not reflected in it.
                if (_objects == null)
                {
                    // The array position is the theme index: 0 is failyFields, 1 is dustyCanyon,
                    // and so on up to 9 for noirTheme.
                    _objects = new T[] {  failyFields, dustyCanyon,
                                frostySteeps, magicFields, apocalypseDown,
                                spookyFields, xmas, chinaTheme, japanTheme,
                                noirTheme };
                }
                return _objects;
            }
        }

        /// <summary>
        /// Gets the correct reference
        /// </summary>
        public virtual T result
        {
            get
            {
                // ThemeInfo.currentIndex must be between 0 and 9; any other value throws.
                return objects[ThemeInfo.currentIndex];
            }
        }

    }
    [System.Serializable]
    public class ThemeSelectGameObjectArray : ThemeObjectSelector<GameObject[]> { }
    [System.Serializable]
    public class ThemeSelectBool : ThemeObjectSelector<bool> { }
    [System.Serializable]
    public class ThemeSelectString : ThemeObjectSelector<string> { }
}
