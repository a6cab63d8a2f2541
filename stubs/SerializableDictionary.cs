// Stand-in for the outside helper class SerializableDictionary: a plain Dictionary, which the
// JsonUtility stand-in saves and loads as a JSON object.
using System;
using System.Collections.Generic;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
