/*
 * Memoizes function calls between Begin and End, keying a shared dictionary on the function and
 * input pair. Outside that window, calls run directly and log a warning. End logs hit statistics
 * and drops the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public static class CachedInvocations
{
    private static bool useInvocationCache = false;
    private static Dictionary<object, object> cache = null;

    // statistics
    private static int hitCount = 0;
    private static int totalCount = 0;

    public static U CachedInvoke<T, U>(this Func<T, U> _func, T _input)
    {
        if (useInvocationCache && cache != null)
        {
            // The key pairs the delegate with its input, so the same input passed to different
            // functions gets separate entries.
            var key = Tuple.Create<Func<T, U>, T>(_func, _input);
            if (!cache.ContainsKey(key))
            {
                cache[key] = _func(_input);
            }
            else
            {
                hitCount++;
            }
            totalCount++;
            return (U)cache[key];
        }
        else if (!useInvocationCache)
        {
            Dev.LogWarning("CachedInvocation", "Called CachedInvocation, but cached invocations not enabled");
        }
        else
        {
            Dev.LogError("CachedInvocation", "CachedInvocations enabled, but cache is null");
        }

        return _func(_input);
    }

    public static void Begin()
    {
        cache = new Dictionary<object, object>();
        useInvocationCache = true;
    }

    public static void End()
    {
        // hitCount and totalCount are not reset by Begin or End, so the logged ratio covers every
        // window so far.
        Dev.Log("CachedInvoke", "Cache Hits:", hitCount, "/", totalCount, 
            "(", Mathf.RoundToInt((float)hitCount / totalCount * 100), "%) Cache size:",
            cache.Count, "entries");

        useInvocationCache = false;
        cache = null;
    }
}
