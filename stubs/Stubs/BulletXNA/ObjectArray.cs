// Stand-in for BulletXNA's ObjectArray (the physics engine is not served here): a list handed to
// the triangle mesh data.
using System.Collections.Generic;

namespace BulletXNA
{
    public class ObjectArray<T> : List<T>
    {
        public ObjectArray(IEnumerable<T> _items) : base(_items)
        {
        }
    }
}
