/*
 * Lets Unity serialize a dictionary: before serialization it copies _myDictionary into the
 * parallel _keys and _values lists, and after deserialization it rebuilds _myDictionary from them.
 * The entries live in _myDictionary, not in the inherited Dictionary base, which these callbacks
 * never touch.
 */
using UnityEngine;
//Do not forget to include the namespaces
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    public List<TKey> _keys = new List<TKey>();
    public List<TValue> _values = new List<TValue>();
    public Dictionary<TKey,TValue> _myDictionary = new Dictionary<TKey, TValue>();
    public void OnBeforeSerialize()
    {
        // Both lists are cleared first, so the entries are not doubled on each save.
        _keys.Clear();
        _values.Clear();
        foreach(KeyValuePair<TKey, TValue> element in _myDictionary)
        {
            _keys.Add(element.Key);
            _values.Add(element.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        _myDictionary = new Dictionary<TKey, TValue>();
        // Rebuilds only up to the shorter list; 3 keys and 2 values give 2 entries, and a repeated
        // key makes Add throw.
        for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
        {
            _myDictionary.Add(_keys[i], _values[i]);
        }
    }

    void OnGUI()//just a way to test if the values is populated correctly or not
    {
        foreach (KeyValuePair<TKey, TValue> element in _myDictionary)
        {
            GUILayout.Label("Key: " + element.Key + " value: " + element.Value);
        }
    }
}
