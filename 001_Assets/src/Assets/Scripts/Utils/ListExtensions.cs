using UnityEngine;
using System.Collections.Generic;

public static class ListExtensions {
	public static Dictionary<string, T> CreateDictionary<T>(string[] keys, T[] values) {
		Dictionary<string, T> dict = new Dictionary<string, T>();
		
		int minLength = Mathf.Min(keys.Length, values.Length);
		for(int i = 0; i < minLength; i++) {
			if(keys[i] != string.Empty) {
				dict.Add(keys[i], values[i]);
			}
		}
		
		return dict;
	}
	
	public static T GetRandom<T>(this T[] list) {
		return list[Random.Range(0, list.Length)];
	}

	public static T GetWeighted<T>(this T[] list, float index, float[] weights) {
		return list[ListExtensions.GetWeightedIndex(index, weights)];
	}

	public static int GetWeightedIndex(float index, float[] weights) {
		float totalWeight = 0f;
		for(int i = 0; i < weights.Length; i++) {
			totalWeight += weights[i];
		}

		float i2 = index * totalWeight;
		for(int i = 0; i < weights.Length; i++) {
			i2 -= weights[i];
			if (i2 <= 0f) { 
				return i;
			}
		}

		return weights.Length - 1;
	}
	
	public static int IndexOf<T>(this T[] list, T elem) where T : System.IComparable {
		for(int i = 0; i < list.Length; i++) {
			if(list[i].CompareTo(elem) == 0) {
				return i;
			}
		}
		
		return -1;
	}

    /// <summary>
    /// Returns a subset of the original list
    /// </summary>
    public static T[] Sublist<T>(this T[] list, int start, int count = -1)
    {
        if (count == -1)
        {
            count = list.Length - start;
        }
        
        T[] subArray = new T[count];
        for (int i = 0; i < count; ++i)
        {
            subArray[i] = list[i + start];
        }

        return subArray;
    }

    /// <summary>
    /// Returns the last element in a list, or the default value if the list is null or empty
    /// </summary>
    public static T Last<T>(this T[] list)
    {
        if (list == null || list.Length == 0)
        {
            return default(T);
        }

        return list[list.Length - 1];
    }
    
   
    /// <summary>
    /// Increments int value at key by amount. If key does not exist, creates it at value amount
    /// </summary>
    /// <returns>Updated value</returns>
    /// <param name="key">Key.</param>
    /// <param name="amount">Amount to increment by.</param>
    /// <param name="dict">Dictionary.</param>
    /// <typeparam name="K">Key type.</typeparam>
    public static int Increment<K>(this Dictionary<K, int> dict, K key, int amount = 1)
    {
        int currVal = 0;
        dict.TryGetValue(key, out currVal);

        dict[key] = currVal + amount;

        return currVal + amount;
    }
   
}
