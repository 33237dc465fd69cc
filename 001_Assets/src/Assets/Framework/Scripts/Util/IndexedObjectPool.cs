/*
 * Keyed pool of reusable objects. GetObject returns a stored object for the key after running the
 * prepare callback on it, or builds a new one through the create callback. StoreObject runs the
 * store callback and files the object back under its key. The key travels with the object in a
 * KeyValuePair, so the caller can return it to the right list.
 */
using System.Collections.Generic;

namespace IxnoLio.Utils
{
  public class IndexedObjectPool<K,V>
  {
    public delegate V CreationCallback(K key, object [] parameters);
    public delegate void ActionCallback(V obj);

    private CreationCallback _create;
    private ActionCallback _prepare;
    private ActionCallback _store;

    private Dictionary<K,List<V>> _pool = new Dictionary<K,List<V>>();

    public IndexedObjectPool(CreationCallback create, ActionCallback prep, ActionCallback store)
    {
      _create = create;
      _prepare = prep;
      _store = store;
    }

    public KeyValuePair<K,V> GetObject(K key, params object [] parameters)
    {
      List<V> list;
      if (!_pool.TryGetValue(key, out list))
      {
        list = new List<V>();
        _pool[key] = list;
      }
      if (list.Count > 0)
      {
        // Takes the object stored earliest, since StoreObject appends at the end.
        KeyValuePair<K,V> ret = new KeyValuePair<K,V>(key, list[0]);
        list.RemoveAt(0);
        if (_prepare!=null)
        {
          _prepare(ret.Value);
        }
        return ret;
      }
      // Newly created objects skip the prepare callback, and the pool keeps no record of objects
      // it has handed out.
      V obj = _create(key, parameters);
       return new KeyValuePair<K,V>(key, obj);
    }

    public void StoreObject(KeyValuePair<K,V> obj)
    {
      if (_store != null)
      {
        _store(obj.Value);
      }
      List<V> list;
      if (!_pool.TryGetValue(obj.Key, out list))
      {
        list = new List<V>();
        _pool[obj.Key] = list;
      }
      list.Add(obj.Value);
    }
  }
}
