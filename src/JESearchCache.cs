/*
 * Caches component searches per requested type on the GameObject. The extension methods add the
 * cache component on demand. Each result is computed once and never refreshed, so components added
 * or removed later are not seen.
 */
using UnityEngine;
using System.Collections.Generic;

public class JESearchCache : MonoBehaviour
{
    /// <summary>
    /// A search that found nothing stores null, so the miss is cached as well.
    /// </summary>
    public Dictionary<System.Type, Component> getComponentInChildren = new Dictionary<System.Type, Component>();
    public Dictionary<System.Type, List<Component>> getComponentsInChildren = new Dictionary<System.Type, List<Component>>();
    /// <summary>
    /// Kept separate from the active-only lists, because the includeInactive flag changes which
    /// components are found.
    /// </summary>
    public Dictionary<System.Type, List<Component>> getComponentsInChildrenAll = new Dictionary<System.Type, List<Component>>();

    public T InternalGetCachedComponentInChildren<T>() where T : Component
    {
        Component target;
        if (!getComponentInChildren.TryGetValue(typeof(T), out target))
        {
            target = gameObject.GetComponentInChildren<T>();
            getComponentInChildren.Add(typeof(T), target);
        }

        if (target == null)
        {
            return null;
        }

        return (T)target;
    }

    public List<Component> InternalGetCachedComponentsInChildren<T>(bool all = false) where T : Component
    {
        List<Component> target;

        Dictionary<System.Type, List<Component>> cachedComponentsList = getComponentsInChildren;
        if (all)
            cachedComponentsList = getComponentsInChildrenAll;

        if (!cachedComponentsList.TryGetValue(typeof(T), out target))
        {
            target = new List<Component>();
            target.AddRange(gameObject.GetComponentsInChildren<T>(all));
            cachedComponentsList.Add(typeof(T), target);
        }

        if (target == null)
            return null;

        return target;
    }
}

public static class JESearchExtension
{
    public static T GetCachedComponentInChildren<T>(this GameObject obj) where T : Component
    {
        JESearchCache script = obj.GetComponent<JESearchCache>();
        if (script == null)
        {
            script = obj.AddComponent<JESearchCache>();
        }
        return script.InternalGetCachedComponentInChildren<T>();
    }

    /// <summary>
    /// Builds a new typed array on each call from the one cached list, so callers can change the
    /// array without touching the cache.
    /// </summary>
    public static T[] GetCachedComponentsInChildren<T>(this GameObject obj, bool all = false) where T : Component
    {
        JESearchCache script = obj.GetComponent<JESearchCache>();
        if (script == null)
        {
            script = obj.AddComponent<JESearchCache>();
        }
        List<Component> comp = script.InternalGetCachedComponentsInChildren<T>(all);
        if (comp == null)
            return new T[] { };

        T[] compList = new T[comp.Count];
        for (int i = 0; i < comp.Count; i++)
        {
            compList[i] = comp[i] as T;
        }
        return compList;
    }
}
