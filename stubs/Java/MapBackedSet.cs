// Stand-in for Apache MINA's org.apache.mina.util.MapBackedSet (as converted by IKVM), declared in the global namespace
// because src/ConcurrentHashSet.cs derives from it unqualified.
public class MapBackedSet : java.util.AbstractSet
{
    protected java.util.Map map;

    public MapBackedSet(java.util.Map map)
    {
        this.map = map ?? throw new java.lang.NullPointerException();
    }

    public MapBackedSet(java.util.Map map, java.util.Collection c) : this(map)
    {
        AddAllFrom(c);
    }

    public override int size() => map.size();
    public override bool contains(object o) => map.containsKey(o);
    public override java.util.Iterator iterator() => map.keySet().iterator();
    public override bool add(object o) => map.put(o, java.lang.Boolean.TRUE) == null;
    public override void clear() => map.clear();
}
