using System.Collections.Generic;
using System.Linq;

namespace Galvefen.Foundation.Utils
{
    /// <summary>
    /// A map read both ways: T1 -> T2 and T2 -> T1. Adding a key again replaces its pair;
    /// when two T1 share one T2, GetT1 answers the last one added. A key not held answers default (null).
    /// </summary>
    public class BidirectionalMapping<T1, T2>
    {
        private readonly Dictionary<T1, T2> forward = new Dictionary<T1, T2>();
        private readonly Dictionary<T2, T1> backward = new Dictionary<T2, T1>();

        public int Count
        {
            get { return forward.Count; }
        }

        public void Add(T1 t1, T2 t2)
        {
            RemoveByT1(t1);
            forward[t1] = t2;
            backward[t2] = t1;
        }

        public bool ContainsT1(T1 t1)
        {
            return forward.ContainsKey(t1);
        }

        public bool ContainsT2(T2 t2)
        {
            return backward.ContainsKey(t2);
        }

        public T2 GetT2(T1 t1)
        {
            T2 t2;
            forward.TryGetValue(t1, out t2);
            return t2;
        }

        public T1 GetT1(T2 t2)
        {
            T1 t1;
            backward.TryGetValue(t2, out t1);
            return t1;
        }

        public List<T2> GetAllT2()
        {
            return forward.Values.ToList();
        }

        public void RemoveByT1(T1 t1)
        {
            T2 t2;
            if (!forward.TryGetValue(t1, out t2))
                return;
            forward.Remove(t1);
            backward.Remove(t2);
            foreach (var kv in forward)
            {
                if (EqualityComparer<T2>.Default.Equals(kv.Value, t2))
                    backward[t2] = kv.Key;
            }
        }

        public void Clear()
        {
            forward.Clear();
            backward.Clear();
        }
    }
}
