using System;
using java.lang;
using System.Collections.Concurrent;

using Object = System.Object;

[Serializable]
public class ConcurrentHashSet : MapBackedSet
{
    private const long serialVersionUID = 8518578988740277828L;

    public ConcurrentHashSet() : base(new java.util.concurrent.ConcurrentHashMap())
    {
    }
    public ConcurrentHashSet(java.util.Collection c) : base(new java.util.concurrent.ConcurrentHashMap(), c){
    }
    // Adds an element atomically. Returns true in success.
    public override bool add(object o)
    {
        // putIfAbsent checks and inserts as one step, so of concurrent adds of one element exactly
        // one returns true.
        java.lang.Boolean previous = (java.lang.Boolean)((java.util.concurrent.ConcurrentMap)this.map).putIfAbsent(o, java.lang.Boolean.TRUE);
        // previous is null means previously no such pair exist.
        return previous == null;
    }
}
