/*
 * Calls the generator on the first Value read of each frame and returns that cached result for
 * later reads; the int.MinValue start forces a first call.
 */
using System;
using UnityEngine;

public class FrameCache<T>
{
    private Func<T> generator;
    private int frameCount;
    private T cache;

    public FrameCache(Func<T> _generator) {
        generator = _generator;
        frameCount = int.MinValue;
    }

    public T Value {
        get {
            if (frameCount < Time.frameCount) {
                cache = generator();
                frameCount = Time.frameCount;
            }

            return cache;
        }
    }
}
